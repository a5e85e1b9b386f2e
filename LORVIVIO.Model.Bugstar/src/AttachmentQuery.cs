/*
 * Immutable description of one REST request to the attachment service: the target URI, the method,
 * an XML content type and the body data. Callers either pass a finished URI, as
 * AttachmentQueryBuilder.ToQuery does, or pass a base query plus a relative path.
 */
using System;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.Configuration.Bugstar;

namespace LORVIVIO.Model.Bugstar
{
    public class AttachmentQuery : IRestQuery
    {
        #region Private Members
        private IBugstarConfig m_Config;
        #endregion // Private Members
        
        #region Properties
        public Uri QueryUri { get; private set; }

        /// <summary>
        /// Method type for request, e.g. GET.
        /// </summary>
        public RequestMethod Method { get; private set; }

        public String ContentType { get; private set; }

        public String Data { get; private set; }
        #endregion // Properties
        
        #region Constructor(s)
        /// <summary>
        /// Chains to the full constructor, so the query defaults to a GET with an empty body.
        /// </summary>
        public AttachmentQuery(IBugstarConfig config, Uri query)
            : this(config, query, RequestMethod.Get)
        {
        }

        public AttachmentQuery(IBugstarConfig config, Uri query, RequestMethod method)
            : this(config, query, method, String.Empty)
        {
        }
            
        public AttachmentQuery(IBugstarConfig config, Uri query, RequestMethod method, String data)
        {
			this.m_Config = config;
			this.QueryUri = query;
            this.ContentType = "application/xml";
            this.Method = method;
            this.Data = data;
        }

        public AttachmentQuery(IBugstarConfig config, IRestQuery baseQuery, String relativeQuery)
        {
            this.m_Config = config;
            // Resolved by standard Uri rules: if the base path has no trailing slash, its last
            // segment is replaced by relativeQuery rather than extended.
            this.QueryUri = new Uri(baseQuery.QueryUri, relativeQuery);
            this.ContentType = "application/xml";
            this.Method = RequestMethod.Get;
            this.Data = String.Empty;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Model.Bugstar namespace
