using System;
using System.Collections.Generic;

using LORVIVIO.Base.Configuration.Bugstar;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Model.Bugstar
{

	/// <summary>
	/// Collects the parts of a Bugstar REST query (base URI, relative path, method, body and GET
	/// parameters) and turns them into a BugstarQuery.
	/// </summary>
	public sealed class BugstarQueryBuilder
	{
		#region Properties
		public IBugstarConfig Config { get; private set; }

		public Uri BaseQuery { get; set; }

		public string RelativeQuery { get; set; }

		/// <summary>
		/// Method of query (GET, POST, DELETE etc).
		/// </summary>
		public RequestMethod Method { get; set; }
		/// <summary>
		/// Content type of the data (used by certain SOAP calls).
		/// </summary>
		public String ContentType { get; set; }
		/// <summary>
		/// Body of the request (used by certain methods).
		/// </summary>
		public String Data { get; set; }

		/// <summary>
		/// Query parameter name-value pairs.
		/// </summary>
		/// <remarks>
		/// Only used in GET methods.
		/// </remarks>
		public IDictionary<String, string> Parameters { get; protected set; }
		#endregion // Properties

		#region Constructor(s)
		/// <summary>
		/// Starts from the service root, so ToQuery inserts the "rest" path segment.
		/// </summary>
		public BugstarQueryBuilder(IBugstarConfig config)
		{
			Config = config;
			BaseQuery = config.RESTService;
			Method = RequestMethod.GET;
			ContentType = "application/xml";

			Parameters = new Dictionary<String, string>();
		}

		/// <summary>
		/// Starts from an existing query's URI, so the relative path is appended straight after it
		/// without a "rest" segment.
		/// </summary>
		public BugstarQueryBuilder(IBugstarConfig config, IRestQuery baseQuery)
		{
			Config = config;
			BaseQuery = baseQuery.QueryUri;
			Method = RequestMethod.GET;
			ContentType = "application/xml";

			Parameters = new Dictionary<String, string>();
		}
		#endregion // Constructor(s)

		#region Methods
		/// <summary>
		/// Parameters are appended only for GET queries that have at least one parameter. For any
		/// other method they are ignored.
		/// </summary>
		public BugstarQuery ToQuery()
		{
			String relativeQuery = RelativeQuery;
			if (Method == RequestMethod.GET && Parameters.Count > 0)
			{
				String parameters = "?";
				foreach (KeyValuePair<String, String> kvp in Parameters)
				{
					parameters += String.Format("{0}={1}&", kvp.Key, kvp.Value);
				}
				// Drops the separator after the last pair, e.g. {a=1, b=2} gives "?a=1&b=2".
				parameters = parameters.TrimEnd(new char[] { '&' });
				relativeQuery += parameters;
			}

			Uri query = null;
			// Uri equality decides whether this builder still points at the service root. Only the
			// root gets the "rest" segment added.
			if (BaseQuery == Config.RESTService)
			{
				query = new Uri(String.Format("{0}/rest/{1}", BaseQuery, relativeQuery));
			}
			else
			{
				query = new Uri(String.Format("{0}/{1}", BaseQuery, relativeQuery));
			}
			return (new BugstarQuery(Config, query, Method, Data));
		}
		#endregion // Methods
	}

} // LORVIVIO.Model.Bugstar
