/*
 * Collects the parts of an attachment-service request in settable properties and turns them into
 * an AttachmentQuery through ToQuery. The base URI comes from the config's AttachmentService or
 * from an existing query. The method defaults to GET and the content type to application/xml.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.Configuration.Bugstar;

namespace LORVIVIO.Model.Bugstar
{
    public sealed class AttachmentQueryBuilder
    {
        #region Properties
		public IBugstarConfig Config { get; private set; }
		
        public Uri BaseQuery { get; set; }

        public String RelativeQuery { get; set; }

        public RequestMethod Method { get; set; }
		
        public String ContentType { get; set; }
		
        public String Data { get; set; }
		
        public IDictionary<String, String> Parameters { get; protected set; }
        #endregion // Properties

        #region Constructor(s)
		public AttachmentQueryBuilder(IBugstarConfig config)
		{
			this.Config = config;
            this.BaseQuery = config.AttachmentService;
			this.Method = RequestMethod.Get;
			this.ContentType = "application/xml";
            this.Parameters = new Dictionary<String, String>();
		}

		public AttachmentQueryBuilder(IBugstarConfig config, IRestQuery baseQuery)
		{
			this.Config = config;
			this.BaseQuery = baseQuery.QueryUri;
			this.Method = RequestMethod.Get;
			this.ContentType = "application/xml";
            this.Parameters = new Dictionary<String, String>();
		}
        #endregion // Constructor(s)
		
		#region Build Methods
		/// <summary>
		/// Build the attachment query based on this builders settings.
		/// </summary>
		public AttachmentQuery ToQuery()
		{
            String query = this.RelativeQuery;
			// Parameters become a query string only for GET; for any other method they are
			// dropped, and the body travels in Data.
			if (this.Method == RequestMethod.Get && Parameters.Count > 0)
			{
				String querystring = "?";
				foreach (KeyValuePair<String, String> parameter in this.Parameters)
				{
					querystring += String.Format("{0}={1}&", parameter.Key, parameter.Value);
				}
				// Removes the trailing separator. For example, id=42 and b=1 first build
				// ?id=42&b=1&, which trims to ?id=42&b=1.
				querystring = querystring.TrimEnd(new char[] { '&'});
				query += querystring;
			}
			
			// Base and relative parts are joined by string formatting with a slash, not by Uri
			// resolution, so the whole base path is kept.
			Uri queryUri = new Uri(String.Format("{0}/{1}", this.BaseQuery, query));
			return new AttachmentQuery(this.Config, queryUri, this.Method, Data);
		}
		#endregion // Build Methods
	}

} // LORVIVIO.Model.Bugstar namespace
