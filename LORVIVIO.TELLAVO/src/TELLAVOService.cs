using System;
using System.IO;
using System.Net;
using System.Text;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// Base of the online services (TELLAVO) web service clients: the shared log and the HTTP
    /// request that each service call makes.
    /// </summary>
    public abstract class TELLAVOService
    {
        #region Private Constants
        private const String c_logCtx = "TELLAVO:Service";
        #endregion // Private Constants

        #region Properties
        /// <summary>
        /// Log for all TELLAVO service clients.
        /// </summary>
        public static IUniversalLog Log
        {
            get;
            private set;
        }

        /// <summary>
        /// The URI of the web service.
        /// </summary>
        protected abstract Uri ServiceUri { get; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Sets up the log before any service logs.
        /// </summary>
        static TELLAVOService()
        {
            LogFactory.Initialize(null, true);
            Log = LogFactory.CreateUniversalLog("TELLAVO");
        }
        #endregion // Constructors

        #region Protected Methods
        /// <summary>
        /// Calls a web service method: "GET" sends the form-encoded data as the query string, any
        /// other method as the request body. Returns the whole response, read into memory, or null
        /// when the ticket is no longer valid or the request fails (both logged).
        /// </summary>
        /// <param name="ticket">Ticket the call is made with; null for calls that need none (login).</param>
        /// <param name="url">The web service method's URL.</param>
        /// <param name="method">HTTP method.</param>
        /// <param name="data">Form-encoded parameters.</param>
        protected Stream RunQuery(AuthTicket ticket, String url, String method, String data)
        {
            if (ticket != null && !ticket.IsValid)
            {
                Log.ErrorCtx(c_logCtx, "Authentication ticket is not valid; {0} not called.", url);
                return null;
            }

            try
            {
                bool get = String.Equals(method, "GET", StringComparison.OrdinalIgnoreCase);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(get && !String.IsNullOrEmpty(data) ? url + "?" + data : url);
                request.Method = method;
                if (!get)
                {
                    byte[] body = Encoding.UTF8.GetBytes(data ?? String.Empty);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(body, 0, body.Length);
                    }
                }

                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    MemoryStream result = new MemoryStream();
                    responseStream.CopyTo(result);
                    result.Position = 0;
                    return result;
                }
            }
            catch (WebException ex)
            {
                Log.ExceptionCtx(c_logCtx, ex, "Request to {0} failed.", url);
                return null;
            }
        }
        #endregion // Protected Methods
    } // TELLAVOService
} // LORVIVIO.TELLAVO
