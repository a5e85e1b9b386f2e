using System;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Immutable once built; each property returns the value fixed at construction.
    /// </summary>
    public class BugstarQuery : IRestQuery
    {
        #region Properties
        public Uri QueryUri
        {
            get { return this._queryUri; }
        }

        public RequestMethod Method
        {
            get { return this._method; }
        }

        public String ContentType
        {
            get { return this._contentType; }
        }

        public String Data
        {
            get { return this._data; }
        }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// The actual rest query object.
        /// </summary>
        private readonly Uri _queryUri;

        /// <summary>
        /// The form of rest request to call the rest service with.
        /// </summary>
        private readonly RequestMethod _method;

        /// <summary>
        /// The content type for the data we would like to pass up to the server.
        /// </summary>
        private readonly String _contentType;

        /// <summary>
        /// The string data we would like to pass as some form of POST or PUT data.
        /// </summary>
        private readonly String _data;
        #endregion // Member Data

        #region Controller Methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public BugstarQuery(Uri query)
            : this(query, RequestMethod.GET)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BugstarQuery(Uri query, RequestMethod method)
            : this(query, method, String.Empty)
        {

        }
            
        /// <summary>
        /// Constructor.
        /// </summary>
        public BugstarQuery(Uri query, RequestMethod method, String data)
        {
            // The URI is stored as given, with no null check. The relative constructor resolves
            // against the base URI and always resets the method to GET.
            this._queryUri = query;
            // Every constructor sends "application/xml", whatever the data holds.
            this._contentType = "application/xml";
            this._method = method;
            // The shorter constructors pass String.Empty, not null. A POST or PUT built through
            // them therefore still writes a zero-length body.
            this._data = data;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BugstarQuery(IRestQuery baseQuery, String relativeQuery)
            : this(new Uri(baseQuery.QueryUri, relativeQuery), RequestMethod.GET, String.Empty)
        {

        }
        #endregion
    }
} // LORVIVIO.Interop.Bugstar namespace
