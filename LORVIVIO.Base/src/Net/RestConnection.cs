using System;
using System.IO;
using System.Net;
using System.Text;

namespace LORVIVIO.Base.Net
{

    /// <summary>
    /// Connection to a REST service. Requests share one cookie container, so a session that the
    /// login query opens carries over to the later queries.
    /// </summary>
    public abstract class RestConnection
    {
        #region Member Data
        /// <summary>
        /// Cookies of the session.
        /// </summary>
        private readonly CookieContainer _cookies;

        /// <summary>
        /// Whether the login query has been run.
        /// </summary>
        private bool _loggedIn;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Whether <see cref="LoginQuery"/> must run before the first query.
        /// </summary>
        protected virtual bool LoginRequired
        {
            get { return (false); }
        }

        /// <summary>
        /// Query that opens the session.
        /// </summary>
        protected virtual IRestQuery LoginQuery
        {
            get { return (null); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        protected RestConnection()
        {
            this._cookies = new CookieContainer();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Runs a query (logging in first where required) and returns the answer's body, which
        /// the caller disposes.
        /// </summary>
        /// <exception cref="RestException">If the service gives no answer or an error status.</exception>
        public virtual Stream RunQuery(IRestQuery query)
        {
            if (null == query)
                throw (new ArgumentNullException("query"));

            if (this.LoginRequired && !this._loggedIn)
            {
                IRestQuery login = this.LoginQuery;
                if (null != login)
                {
                    using (Stream loginResponse = this.Send(login))
                    {
                    }
                }
                this._loggedIn = true;
            }
            return (this.Send(query));
        }
        #endregion // Methods

        #region Private Methods
        /// <summary>
        /// Sends the request; the body is copied so the connection is released at once.
        /// </summary>
        private Stream Send(IRestQuery query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(query.QueryUri);
            request.Method = query.Method.ToString();
            request.CookieContainer = this._cookies;
            request.UseDefaultCredentials = true;
            if (null != query.ContentType)
                request.ContentType = query.ContentType;

            try
            {
                if (null != query.Data && RequestMethod.GET != query.Method)
                {
                    byte[] data = Encoding.UTF8.GetBytes(query.Data);
                    request.ContentLength = data.Length;
                    using (Stream requestStream = request.GetRequestStream())
                        requestStream.Write(data, 0, data.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    MemoryStream body = new MemoryStream();
                    responseStream.CopyTo(body);
                    body.Seek(0, SeekOrigin.Begin);
                    return (body);
                }
            }
            catch (WebException ex)
            {
                throw (new RestException(String.Format("{0} {1} failed: {2}", query.Method, query.QueryUri, ex.Message), ex));
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Base.Net namespace
