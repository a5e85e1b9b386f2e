using System;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Configuration.Bugstar;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Model.Bugstar
{
	/// <summary>
	/// IRestQuery implementation for Bugstar REST API.
	/// </summary>
	/// This class implements LORVIVIO.Base.Net.IRestQuery and is suitable for use with
	/// LORVIVIO.Base.Net.RestConnection based objects.
	/// 
	/// The following Uri format is supported to target the Bugstar REST API:
	/// 
	/// { BugstarURI }/rest/search.xml?fields= { fieldname } ,...&amp;search=&term;&amp;project= { project_name }
	/// 
	/// { BugstarURI }/rest/data/add/{ comma_separated_attributes }
	/// 
	/// { BugstarURI }/rest/data/remove/{ bug_id }
	/// 
	/// { BugstarURI }/rest/data/change/{ bug_id }
	/// 
	/// { BugstarURI }/rest/data/search/dataview/output/{ searchTerm }/{ optional_sortBy }
	/// 
	/// version = { majorVersion } . { minorVersion }
	/// 
	public class BugstarQuery : IRestQuery
	{
        #region Members
        private IBugstarConfig m_Config;
        #endregion // Members
        
        #region Properties
        public System.Uri QueryUri { get; private set; }

		/// <summary>
		/// Method of query (GET, POST, DELETE etc).
		/// </summary>
        public RequestMethod Method { get; private set; }
        /// <summary>
        /// Content type of the data (used by certain SOAP calls).
        /// </summary>
        public String ContentType { get; private set; }
        /// <summary>
        /// Body of the request (used by certain methods).
        /// </summary>
        public String Data { get; private set; }
		#endregion // Properties

		#region Constructor(s)
		/// <summary>
		/// Defaults to a GET with an empty body.
		/// </summary>
		public BugstarQuery(IBugstarConfig config, System.Uri query)
            : this(config, query, RequestMethod.GET)
		{
		}

        public BugstarQuery(IBugstarConfig config, System.Uri query, RequestMethod method)
            : this(config, query, method, string.Empty)
		{
		}

        public BugstarQuery(IBugstarConfig config, System.Uri query, RequestMethod method, String data)
        {
            this.m_Config = config;

            this.QueryUri = query;
            // The content type is always XML. Only ToQuery and these constructors set the query
            // fields.
            this.ContentType = "application/xml";
            this.Method = method;
            this.Data = data;
        }

        public BugstarQuery(IBugstarConfig config, IRestQuery baseQuery, String relativeQuery)
		{
            this.m_Config = config;

            // Uses standard relative URI resolution. Without a trailing slash on the base, its
            // last segment is replaced, so "…/Projects/5" plus "Teams/3" gives
            // "…/Projects/Teams/3".
            this.QueryUri = new System.Uri(baseQuery.QueryUri, relativeQuery);
            this.ContentType = "application/xml";
            this.Method = RequestMethod.GET;
            this.Data = string.Empty;
		}
		#endregion // Constructor(s)
	}

} // LORVIVIO.Model.Bugstar namespace
