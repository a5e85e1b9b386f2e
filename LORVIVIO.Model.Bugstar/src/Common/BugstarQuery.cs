using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.ConfigParser;

namespace LORVIVIO.Model.Bugstar.Common
{
    /// <summary>
    /// Bugstar REST query class that builds the query uri and stores it for later execution
    /// </summary>
    public class BugstarQuery
    {
        #region Enums

        /// <summary>
        /// The HTTP protocol method of the given query
        /// </summary>
        public enum RequestMethod
        {
            /// <summary>
            /// The GET method is used to retrieve information from the given server using a given URI.
            /// Requests using GET should only retrieve data and should have no other effect on the data.
            /// </summary>
            GET,

            POST
        }

        public enum BugstarService
        {
            /// <summary>
            /// Specifies the bugstar rest api
            /// </summary>
            REST,

            /// <summary>
            /// Specifies the bugstar file attachment service api
            /// </summary>
            Attachment
        }
        #endregion // Enums

        #region Properties
        /// <summary>
        /// The query string within its uri associated with this query
        /// </summary>
        public String QueryString
        {
            get;
            set;
        }

        /// <summary>
        /// The query parameters that should be in the uri after the query string
        /// </summary>
        public Dictionary<String, String> Parameters
        {
            get;
            protected set;
        }

        /// <summary>
        /// The http protocol method the query should be executed with
        /// </summary>
        public RequestMethod Method
        {
            get;
            set;
        }

        /// <summary>
        /// The Bugstar service this query should be executed against.
        /// </summary>
        public BugstarService Service
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the query uri from the query 
        /// </summary>
        public Uri QueryUri
        {
            get
            {
                Uri subURI;
                if (Service == BugstarService.REST)
                {
                    // The REST service gets a fixed "rest" segment between its service path and
                    // the query string; attachments do not.
                    subURI = new Uri(String.Format("https://{0}:{1}/{2}/rest/{3}",
                                                   s_bugstarServer, s_bugstarPort, s_bugstarRestService, QueryString));
                }
                else
                {
                    subURI = new Uri(String.Format("https://{0}:{1}/{2}/{3}",
                                                   s_bugstarServer, s_bugstarPort, s_bugstarAttachmentService, QueryString));
                }

                // Parameters are only put into the address for GET; for POST they are left out of
                // the address entirely.
                if (Method == RequestMethod.GET && Parameters.Count > 0)
                {
                    String parametersString = "?";
                    foreach (KeyValuePair<String, String> kvp in Parameters)
                    {
                        // Keys and values are URL-encoded.
                        parametersString += String.Format("{0}={1}&", Uri.EscapeDataString(kvp.Key ?? String.Empty), Uri.EscapeDataString(kvp.Value ?? String.Empty));
                    }
                    // Removes the trailing separator, e.g. a=1 and b=2 give "?a=1&b=2".
                    parametersString = parametersString.TrimEnd(new char[] { '&' });

                    // A reference starting with "?" keeps the base path and only replaces its
                    // query part.
                    return new Uri(subURI, parametersString);
                }
                return subURI;
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Empty default constructor, GET type http protocol with an empty query we assume.
        /// </summary>
        public BugstarQuery()
            : this("")
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="query">The query string within the uri, no spaces.</param>
        public BugstarQuery(String query)
            : this(query, RequestMethod.GET, BugstarService.REST)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="query">The query string within the uri, no spaces.</param>
        /// <param name="method">The method used in the url protocol.</param>
        /// <param name="service">The bugstar service that should be queried.</param>
        public BugstarQuery(String query, RequestMethod method, BugstarService service)
        {
            this.QueryString = query;
            this.Method = method;
            this.Service = service;
            // Starts empty so QueryUri can read Count without a null check.
            this.Parameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BugstarQuery(BugstarQuery baseQuery, String relativeQuery)
        {
            // Joins with a slash, so a base of "projects" and relative "5" gives "projects/5"; an
            // empty base yields a leading slash.
            this.QueryString = baseQuery.QueryString + "/" + relativeQuery;
            this.Method = baseQuery.Method;
            this.Service = baseQuery.Service;
            this.Parameters = new Dictionary<string, string>();
            // Copies the entries so later changes to either query's parameters do not affect the
            // other.
            foreach (KeyValuePair<String, String> kvp in baseQuery.Parameters)
            {
                this.Parameters.Add(kvp.Key, kvp.Value);
            }
        }
        #endregion // Constructor(s)

        #region Static members
        private static readonly String s_bugstarServer;

        private static readonly UInt32 s_bugstarPort;

        private static readonly String s_bugstarRestService;

        private static readonly String s_bugstarAttachmentService;
        #endregion // Static Members
        #region Static Constructor
        /// <summary>
        /// Reads the server settings once per process; every query then shares them, and changes to
        /// the configuration after first use are not picked up.
        /// </summary>
        static BugstarQuery()
        {
            using (ConfigGameView gv = new ConfigGameView())
            {
                s_bugstarServer = gv.BugstarServer;
                s_bugstarPort = gv.BugstarPort;
                s_bugstarRestService = gv.BugstarRestService;
                s_bugstarAttachmentService = gv.BugstarAttachmentService;
            }
        }
        #endregion // Static Constructor
    }
}
