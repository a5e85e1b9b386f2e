/*
 * Collects the pieces of an attachment-service request in settable properties and turns them into
 * an AttachmentQuery. Either constructor seeds the base address, a GET method, an XML content type
 * and an empty parameter map. Callers then set RelativeQuery, Method, Data and Parameters before
 * calling ToQuery, which joins them into one URI.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Interop.Bugstar
{
    public sealed class AttachmentQueryBuilder
    {
        #region Properties
        /// <summary>
        /// Not known from a connection, which holds only the service addresses; null.
        /// </summary>
        public IBugstarConfig Config { get; private set; }

        public Uri BaseQuery { get; set; }

        public String RelativeQuery { get; set; }

        public RequestMethod Method { get; set; }

        public String ContentType { get; set; }

        public String Data { get; set; }

        public IDictionary<String, String> Parameters { get; protected set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Construct given a BugstarConnection object.
        /// </summary>
        public AttachmentQueryBuilder(BugstarConnection connection)
        {
            this.BaseQuery = connection.AttachmentService;
            this.Method = RequestMethod.GET;
            this.ContentType = "application/xml";
            this.Parameters = new Dictionary<String, String>();
        }

        /// <summary>
        /// Construct given an existing REST Query; useful for sub-queries.
        /// </summary>
        public AttachmentQueryBuilder(BugstarConnection connection, IRestQuery baseQuery)
        {
            this.BaseQuery = baseQuery.QueryUri;
            this.Method = RequestMethod.GET;
            this.ContentType = "application/xml";
            this.Parameters = new Dictionary<String, String>();
        }
        #endregion // Constructor(s)

        #region Public Methods
        public AttachmentQuery ToQuery()
        {
            String relativeQuery = this.RelativeQuery;
            // Parameters become a query string only for GET; for any other method they are left
            // out of the URI, and only Data travels with the query.
            if (RequestMethod.GET == this.Method && this.Parameters.Count > 0)
            {
                String parameters = "?";
                foreach (KeyValuePair<String, String> parameter in this.Parameters)
                {
                    parameters += String.Format("{0}={1}&", parameter.Key, parameter.Value);
                }
                // With Parameters {id=5, name=a} the loop builds "?id=5&name=a&", which is trimmed
                // to "?id=5&name=a"; the pairs follow the dictionary's enumeration order.
                parameters = parameters.TrimEnd('&');
                relativeQuery += parameters;
            }

            // Base and relative parts are joined as strings with one slash, so a null
            // RelativeQuery yields the base address followed by a trailing slash.
            Uri baseQuery = new Uri(String.Format("{0}/{1}", this.BaseQuery, relativeQuery));
            // Data is null unless set, since neither constructor assigns it.
            return (new AttachmentQuery(this.Config, baseQuery, this.Method, this.Data));
        }
        #endregion // Public Methods
    }

} // LORVIVIO.Interop.Bugstar namespace
