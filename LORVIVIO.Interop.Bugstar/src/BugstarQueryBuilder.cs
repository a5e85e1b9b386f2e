using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Gathers a relative path, method and parameters against a base URI; ToQuery turns them into a
    /// BugstarQuery.
    /// </summary>
    public sealed class BugstarQueryBuilder
    {
        #region Properties

        /// <summary>
        /// Base query to execute all queries against.
        /// </summary>
        public Uri BaseQuery { get; private set; }

        /// <summary>
        /// Relative query appended to base query.
        /// </summary>
        public String RelativeQuery { get; set; }

        /// <summary>
        /// HTTP request method.
        /// </summary>
        public RequestMethod Method { get; set; }

        /// <summary>
        /// HTTP content type.
        /// </summary>
        public String ContentType { get; set; }

        /// <summary>
        /// HTTP data.
        /// </summary>
        public String Data { get; set; }

        /// <summary>
        /// Parameters.
        /// </summary>
        public IDictionary<String, String> Parameters { get; private set; }

        #endregion // Properties

        #region Constructor(s)
        public BugstarQueryBuilder(IRestQuery baseQuery)
            : this(baseQuery.QueryUri)
        {
            
        }

        /// <summary>
        /// Defaults to GET with an empty parameter set; callers change Method or Parameters after
        /// construction.
        /// </summary>
        public BugstarQueryBuilder(Uri baseQuery)
        {
            this.BaseQuery = baseQuery;

            this.Method = RequestMethod.GET;
            this.ContentType = "application/xml";
            this.Parameters = new Dictionary<String, String>();
        }

        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Build validated HTTP Query as part of the HTTP front-end.
        /// </summary>
        public BugstarQuery ToQuery()
        {
            String relative = this.RelativeQuery;

            // Parameters are appended only for GET; for other methods they are ignored, and Data
            // carries the payload.
            if ((Method == RequestMethod.GET) && (Parameters.Any())) {

                // Append query parameters.
                String queryParameters = "?";
                // Keys and values are URL-encoded. For example, {a:1, b:2} gives "?a=1&b=2"
                // after the trailing '&' is trimmed.
                foreach (var parameter in Parameters)
                    queryParameters += String.Format("{0}={1}&", Uri.EscapeDataString(parameter.Key ?? String.Empty), Uri.EscapeDataString(parameter.Value ?? String.Empty));
                queryParameters = queryParameters.TrimEnd( '&' );
                relative += queryParameters;  
            }

            // Base and relative parts are joined with a single "/".
            Uri query = new Uri(String.Format("{0}/{1}", this.BaseQuery, relative));
            return new BugstarQuery(query, this.Method, this.Data);
        }
        #endregion // Controller Methods
    } // BugstarQueryBuilder class
} // LORVIVIO.Interop.Bugstar namespace
