using System;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Bugstar RESTful attachment-service XML query object.
    /// </summary>
    public class AttachmentQuery : IRestQuery
    {
        private IBugstarConfig m_Config;

        #region Properties
        /// <summary>
        /// Query Uniform Resource Identifier (URI).
        /// </summary>
        public Uri QueryUri { get; private set; }

        /// <summary>
        /// Query request method (see LORVIVIO.Base.Net).
        /// </summary>
        public RequestMethod Method { get; private set; }

        /// <summary>
        /// Query content type.
        /// </summary>
        public String ContentType { get; private set; }

        /// <summary>
        /// Query data (optional when not supplying XML).
        /// </summary>
        public String Data { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Standard constructor, specifying query URI.
        /// </summary>
        public AttachmentQuery(IBugstarConfig config, Uri query)
            : this(config, query, RequestMethod.GET)
        {
        }

        /// <summary>
        /// Standard constructor, specifying query URI and Method; with no data.
        /// </summary>
        public AttachmentQuery(IBugstarConfig config, Uri query, RequestMethod method)
            : this(config, query, method, String.Empty)
        {
        }

        /// <summary>
        /// Standard constructor, specifying query URI, method and other parameters.
        /// </summary>
        public AttachmentQuery(IBugstarConfig config, Uri query, RequestMethod method, String data)
        {
            this.m_Config = config;
            this.QueryUri = query;
            // Content type is fixed to XML for every query; callers cannot override it through
            // these constructors.
            this.ContentType = "application/xml";
            this.Method = method;
            // Data defaults to an empty string rather than null when built through the shorter
            // constructors.
            this.Data = data;
        }

        /// <summary>
        /// Constructor, from base IRestQuery object and relative query to append.
        /// </summary>
        public AttachmentQuery(IBugstarConfig config, IRestQuery baseQuery, String relativeQuery)
        {
            this.m_Config = config;
            // The relative query resolves against the base URI by standard URI rules, so without a
            // trailing slash on the base its last path segment is replaced, and a relative query
            // starting with "/" replaces the whole base path.
            this.QueryUri = new Uri(baseQuery.QueryUri, relativeQuery);
            this.ContentType = "application/xml";
            // Sub-queries built this way are always GET requests with no data.
            this.Method = RequestMethod.GET;
            this.Data = String.Empty;
        }
        #endregion // Constructor(s)
    }
}
