using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Bugstar System Connection
    /// </summary>
    public class BugstarConnection : IBugstarQueryService
    {
        #region Contant
        /// <summary>
        /// String used as the log context.
        /// </summary>
        private const String LogCtx = "Bugstar REST";

        /// <summary>
        /// Size of buffer used to read in our XML. 
        /// </summary>
        private const Int32 BufferSize = 4096;
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Returns the URI of the REST Service.
        /// </summary>
        public Uri RESTService { get; private set; }

        /// <summary>
        /// Returns the URI of the attachment service.
        /// </summary>
        public Uri AttachmentService { get; private set; }

        /// <summary>
        /// Returns the URI of the login / authentication service.
        /// </summary>
        public Uri AuthenticationService { get; private set; }

        /// <summary>
        /// Flag that indicates whether the bugstar server connection is read only (e.g. for cruiseControl builds).
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Bugstar interop logging object.
        /// </summary>
        internal static IUniversalLog Log { get; private set; }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// Authentication cookie timeout.
        /// </summary>
        private readonly Int32 _authenticationCookieTimeoutDuration;

        /// <summary>
        /// Authentication updates byte array.
        /// </summary>
        private Byte[] _authDataBytes;

        /// <summary>
        /// Authentication cookie for the current Bugstar session.
        /// </summary>
        private Cookie _authenticatedCookie;

        /// <summary>
        /// Authentication cookie expiration date and time for the 
        /// current Bugstar session.
        /// </summary>
        private DateTime _authenticatedCookieExpiration;
        #endregion // Member Data

        #region Controller Methods
        /// <summary>
        /// Static constructor; setup logging object.
        /// </summary>
        static BugstarConnection()
        {
            // One log instance is shared by every connection in the process.
            Log = LogFactory.CreateUniversalLog("LORVIVIO.Interop.Bugstar", true);
        }

        /// <summary>
        /// Constructor; setup bugstar services.
        /// </summary>
        [Obsolete("Prefer version that accepts the authentication service. This is available from the BugstarConfig object.")]
        public BugstarConnection(Uri restService, Uri attachmentService)
        {
            if (null == restService)
                throw new ArgumentNullException("restService");
            this.RESTService = restService;
            // This constructor accepts a null attachment service, unlike the other one.
            this.AttachmentService = attachmentService;
            this.IsReadOnly = false;
            this.AuthenticationService = new Uri(this.RESTService, "./j_spring_security_check");
            this._authenticationCookieTimeoutDuration = 1800000;
        }

        /// <summary>
        /// Constructor; setup bugstar services.
        /// </summary>
        public BugstarConnection(Uri restService, Uri attachmentService, Uri authenticationService, int authenticationCookieTimeout = 1800000)
        {
            if (null == restService)
                throw new ArgumentNullException("restService");
            if (attachmentService == null)
                throw new ArgumentNullException("attachmentService");
            if (authenticationService == null)
                throw new ArgumentNullException("authenticationService");

            this._authenticationCookieTimeoutDuration = authenticationCookieTimeout;
            this.RESTService = restService;
            this.AttachmentService = attachmentService;
            this.AuthenticationService = authenticationService;
            this.IsReadOnly = false;
        }
        #endregion // RESTful Controller Methods

        #region Authentication Accessor Methods

        /// <summary>
        /// returns whether the connection is in a valid state.
        /// </summary>
        public bool IsValidConnection()
        {
            // This only checks that a cookie is held, not that it is still in date.
            return (this._authenticatedCookie != null);
        }

        /// <summary>
        /// Returns whether the authentication cookie has expired.
        /// </summary>
        private bool AuthenticationCookieExpired
        {
            get
            {
                // Before any cookie is set, the expiration holds DateTime.MinValue, so this
                // reports expired.
                return (this._authenticatedCookieExpiration < DateTime.UtcNow);
            }
        }
        #endregion //Authenitcation Accessor Methods

        #region Rest Web Query Operations

        /// <summary>
        /// Logs the connection into the rest service.
        /// </summary>
        /// <param name="username">Username to login as.</param>
        /// <param name="password">Password corresponding to the specied username.</param>
        /// <param name="domain">Domain that the user should be authenticated against.</param>
        /// <returns>The ticket representing the current logged in user.</returns>
        public BugstarTicket Login(string username, string password, string domain)
        {
            BugstarQueryBuilder builder = new BugstarQueryBuilder(RESTService);
            builder.RelativeQuery = "Projects";
            IRestQuery query = builder.ToQuery();

            // This result is only logged. The request still goes ahead, because a host can block
            // ping and still answer HTTP.
            if (!IsServerAvailable(query.QueryUri.Host))
            {
                Log.ToolError("Unable to reach the server located at: " + query.QueryUri.Host);
            }

            // Build the authentication request.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(query.QueryUri);
                request.Method = query.Method.ToString();
                request.Timeout = 60000; // 1 minute.
                CookieContainer cookies = new CookieContainer();
                request.CookieContainer = cookies;
                LogFactory.ApplicationLog.Debug("REST request: {0}", request.RequestUri);

                // Attempt to request cookie.
                Cookie cookie = null;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (null != response)
                    {
                        CookieCollection responseCookies = cookies.GetCookies(query.QueryUri);
                        // The first cookie the server set for the query URI is taken as the
                        // anonymous session cookie. If the server sets none, this index throws.
                        cookie = responseCookies[0];
                    }
                }

                String authData = username;
                if (!String.IsNullOrEmpty(domain))
                {
                    // For example, user "build" in domain "corp" becomes "build@corp", which is
                    // escaped to "build%40corp".
                    authData += "@" + domain;
                }
                authData = Uri.EscapeDataString(authData);
                string authPass = Uri.EscapeDataString(password);
                // For example, "j_username=build%40corp&j_password=p%26ss" for the password
                // "p&ss".
                string postData = ("j_username=" + authData) + "&j_password=" + authPass;
                // ASCII is enough because escaping has already percent-encoded every non-ASCII
                // character. These bytes are kept so that RunQuery can renew an expired cookie
                // without asking for credentials again.
                _authDataBytes = System.Text.Encoding.ASCII.GetBytes(postData);
                // The stored cookie becomes the first cookie for the authentication URI after the
                // form post.
                this.AcquireAuthenticatedCookie(cookie);

                // Check to see if we have an actual authenticated state; then 
                // return a valid ticket.
                if (cookie.Equals(_authenticatedCookie))
                {
                    // The server handed back a cookie equal to the anonymous one, so the
                    // credentials were not accepted. Clearing it makes IsValidConnection report
                    // false.
                    _authenticatedCookie = null;
                    throw new InvalidLoginException("The rest login details provided were not valid.");
                }
                else
                {
                    // The ticket expiry is now plus the configured timeout, which was set during
                    // cookie acquisition.
                    return (BugstarTicket.Create(_authenticatedCookie, _authenticatedCookieExpiration));
                }
            }
            catch (WebException ex)
            {
                // The status is found from the exception's message text. Only messages holding
                // these exact phrases map to typed exceptions.
                if (ex.Message.Contains("(400) Bad Request"))
                {
                    throw new BadRequestException("Bad Request");
                }
                else if (ex.Message.Contains("(401) Unauthorized"))
                {
                    throw new InvalidLoginException("The rest login details provided were not valid.");
                }
                else if (ex.Message.Contains("(404) Not Found"))
                {
                    throw new NotFoundException("404 web exception occurred while processing REST command.", ex);
                }
                else if (ex.Message.Contains("(405) Method Not Allowed"))
                {
                    throw new MethodNotAllowedException("405 web exception occurred while processing REST command.", ex);
                }
                else if (ex.Message.Contains("(500) Internal Server Error"))
                {
                    throw new InternalServerException("Internal server exception occurred while processing REST command.", ex);
                }
                // Any other WebException is rethrown with its original stack.
                throw;
            }
        }

        /// <summary>
        /// Pre logs the connection into the rest service by installing the specified ticket into the connection.
        /// </summary>
        /// <param name="bugstarTicket">The bugstar ticket to install for the connection.</param>
        public bool Login(BugstarTicket bugstarTicket)
        {
            if (bugstarTicket == null)
                throw new ArgumentNullException("bugstarTicket");

            // Check the ticket - if it's not valid return
            if (!bugstarTicket.IsValid)
            {
                Log.Warning("Given Bugstar Ticket is no longer valid.");
                return false;
            }

            BugstarQueryBuilder builder = new BugstarQueryBuilder(RESTService);
            builder.RelativeQuery = "Projects";
            IRestQuery query = builder.ToQuery();

            if (!IsServerAvailable(query.QueryUri.Host))
            {
                Log.ToolError("Unable to reach the server located at: " + query.QueryUri.Host);
            }

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(query.QueryUri);
                request.Method = query.Method.ToString();
                request.Timeout = 60000; // 1 minute.
                CookieContainer cookies = new CookieContainer();
                cookies.Add(bugstarTicket.Cookie);
                request.CookieContainer = cookies;
                LogFactory.ApplicationLog.Debug("REST request: {0}", request.RequestUri);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // HttpWebRequest follows redirects, so a ticket the server rejects by
                    // redirecting, for example to a login page, gives a different ResponseUri and
                    // is refused.
                    bool success = Object.Equals(response.ResponseUri, query.QueryUri);
                    if (success)
                    {
                        // The expiry comes from the ticket, not from the timeout. No credential
                        // bytes are stored here.
                        _authenticatedCookie = bugstarTicket.Cookie;
                        _authenticatedCookieExpiration = bugstarTicket.ExpirationDateTime;
                        return true;
                    }
                }
                // Any failure, including network errors, reports false rather than throwing.
                return false;
            }
            catch (Exception)
            {
                // Lets just return false from here.
                return false;
            }
        }

        /// <summary>
        /// Runs the specified REST query.
        /// </summary>
        /// <param name="query">Rest query to run.</param>
        /// <returns>Xml document containing the stream that application as received back from the rest query.</returns>
        public Stream RunQuery(IRestQuery query)
        {
            try
            {
                Log.DebugCtx(LogCtx, "{0} [{1}]", query.QueryUri, query.Method);

                if (!IsServerAvailable(query.QueryUri.Host))
                {
                    LogFactory.ApplicationLog.Error("Unable to reach the server located at: " + query.QueryUri.Host);
                }

                // Ensure we have a valid login for the system; and authenticated cookie exists and is in date.
                if (null == _authenticatedCookie)
                {
                    // One of the Login overloads must have succeeded first.
                    throw new InvalidLoginException("Not logged in!");
                }
                if (this.AuthenticationCookieExpired)
                {
                    // Renewal posts the stored credential bytes, together with the current cookie,
                    // before the query runs.
                    AcquireAuthenticatedCookie(this._authenticatedCookie);
                }

                // Build the web request for the REST query.
                Uri uri = query.QueryUri;
                LogFactory.ApplicationLog.Message("Executing rest query: {0}.", uri);

                // Build the authentication request.
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    request.Method = query.Method.ToString();

                    // Need to do the parsing ourselves not the cleverness of HttpWebRequest as it's making XHR requests.
                    System.Net.CookieContainer cookies = new System.Net.CookieContainer();
                    // A fresh container per request means only the session cookie is sent.
                    cookies.Add(_authenticatedCookie);
                    request.CookieContainer = cookies;

                    // Add the POST data if there is any.
                    if ((query.Method == RequestMethod.POST || query.Method == RequestMethod.PUT) &&
                        query.Data != null)
                    {
                        // ContentLength must be the UTF-8 byte count, not the character count. For
                        // example, "é" is one character but two bytes.
                        byte[] postData = System.Text.Encoding.UTF8.GetBytes(query.Data);
                        request.ContentType = query.ContentType;
                        request.ContentLength = postData.Length;
                        using (Stream dataStream = request.GetRequestStream())
                        {
                            dataStream.Write(postData, 0, postData.Length);
                            dataStream.Close();
                        }
                    }

                    // The whole body is buffered in memory, and the caller owns and disposes the
                    // returned stream.
                    MemoryStream xmlStream = new MemoryStream();
                    WebResponse response = request.GetResponse();
                    // The expiry slides: each successful response pushes it a full timeout beyond
                    // now. GetResponse throws on error statuses, so failed requests never extend
                    // it.
                    this.UpdateCookieTimeout();

                    using (Stream responseStream = response.GetResponseStream())
                        responseStream?.CopyTo(xmlStream);
                    // Rewind so the caller reads from the start.
                    xmlStream.Position = 0;

                    return xmlStream;
                }
                catch (WebException ex)
                {
                    if (ex.Message.Contains("(400) Bad Request"))
                    {
                        throw new BadRequestException("Bad Request");
                    }
                    else if (ex.Message.Contains("(401) Unauthorized"))
                    {
                        throw new InvalidLoginException("The rest login details provided were not valid.");
                    }
                    else if (ex.Message.Contains("(404) Not Found"))
                    {
                        throw new NotFoundException("404 web exception occurred while processing REST command.", ex);
                    }
                    else if (ex.Message.Contains("(405) Method Not Allowed"))
                    {
                        throw new MethodNotAllowedException("405 web exception occurred while processing REST command.", ex);
                    }
                    else if (ex.Message.Contains("(500) Internal Server Error"))
                    {
                        throw new InternalServerException("Internal server exception occurred while processing REST command.", ex);
                    }
                    throw;
                }
            }
            catch (Exception ex)
            {
                // This also wraps the typed exceptions thrown above, so callers see a
                // BugstarException with the typed one as its InnerException.
                throw new BugstarException("Bugstar encountered an error retrieving the Query", ex);
            }
        }

        /// <summary>
        /// Runs a rest query and processes the response as a memory stream
        /// </summary>
        /// <param name="query">Rest query to run.</param>
        /// <returns>Xml document containing the stream that application as received back from the rest query.</returns>
        public async Task<Stream> RunQueryAsync(IRestQuery query)
        {
            try
            {
                Log.DebugCtx(LogCtx, "{0} [{1}]", query.QueryUri, query.Method);

                // Ensure we have a valid login for the system; and authenticated cookie exists and is in date.
                if (null == _authenticatedCookie)
                {
                    throw new InvalidLoginException("Not logged in!");
                }
                if (this.AuthenticationCookieExpired)
                {
                    // Renewal here is synchronous and blocks the calling thread.
                    this.AcquireAuthenticatedCookie(this._authenticatedCookie);
                }

                // Build the web request for the REST query.
                Uri uri = query.QueryUri;

                // Build the authentication request.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = query.Method.ToString();

                // Need to do the parsing ourselves not the cleverness of HttpWebRequest as it's making XHR requests.
                CookieContainer cookies = new CookieContainer();
                cookies.Add(_authenticatedCookie);
                request.CookieContainer = cookies;

                // Add the POST data if there is any.
                if ((query.Method == RequestMethod.POST || query.Method == RequestMethod.PUT) &&
                    query.Data != null)
                {
                    byte[] postData = Encoding.UTF8.GetBytes(query.Data);
                    request.ContentType = query.ContentType;
                    request.ContentLength = postData.Length;
                    using (Stream dataStream = request.GetRequestStream())
                    {
                        // ConfigureAwait(false) avoids resuming on the caller's context, so
                        // blocking callers on a UI thread do not deadlock.
                        await dataStream.WriteAsync(postData, 0, postData.Length).ConfigureAwait(false);
                    }
                }

                MemoryStream xmlStream = new MemoryStream();
                WebResponse response = await request.GetResponseAsync().ConfigureAwait(false);
                // The expiry slides just as in RunQuery.
                this.UpdateCookieTimeout();

                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        await responseStream.CopyToAsync(xmlStream).ConfigureAwait(false);
                    }
                }

                xmlStream.Position = 0;

                return xmlStream;
            }
            catch (Exception ex)
            {
                // This path has no status mapping, so a WebException is the direct InnerException.
                throw new BugstarException("Bugstar encountered an error retrieving the Query", ex);
            }
        }

        /// <summary>
        /// Runs the specified REST query and assumes an XML result.
        /// </summary>
        /// <param name="query">Rest query to run.</param>
        /// <returns>Xml document containing the XML that application received back from the rest query.</returns>
        public XDocument RunQueryWithXmlResult(IRestQuery query)
        {
            try
            {
                using (Stream s = RunQuery(query))
                {
                    if (null == s)
                    {
                        Log.ErrorCtx(LogCtx, "Failed to read back XML data.");
                        return (null);
                    }

                    using (MemoryStream xmlMemoryStream = new MemoryStream())
                    {
                        byte[] buffer = new byte[BufferSize];
                        Int32 read;
                        Int32 totalRead = 0;
                        while ((read = s.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            xmlMemoryStream.Write(buffer, 0, read);
                            totalRead += read;
                        }
                        xmlMemoryStream.Seek(0, SeekOrigin.Begin);
                        return (XDocument.Load(xmlMemoryStream));
                    }
                }
            }
            catch (Exception ex)
            {
                // A BugstarException from RunQuery is wrapped again here, so the typed cause sits
                // two levels down.
                throw new BugstarException("Bugstar encountered an error retrieving the XML Query", ex);
            }
        }

        public async Task<XDocument> RunQueryWithXmlResultAsync(IRestQuery query)
        {
            try
            {
                using (Stream stream = await this.RunQueryAsync(query).ConfigureAwait(false))
                {
                    return (XDocument.Load(stream));
                }
            }
            catch (Exception ex) when (!(ex is BugstarException))
            {
                // The filter lets a BugstarException from RunQueryAsync pass through unwrapped.
                // Only load and parse errors are wrapped here.
                throw new BugstarException("Bugstar encountered an error retrieving the XML Query", ex);
            }
        }

        /// <summary>
        /// Assigns a cookie to the REST service context required for authentication to
        /// produce valid REST responses.
        /// </summary>
        private void AcquireAuthenticatedCookie(System.Net.Cookie cookie)
        {
            // The credential bytes are set only by the username/password Login, so a session that
            // came from a ticket cannot be renewed and must log in again.
            if (null == this._authDataBytes)
            {
                _authenticatedCookie = null;
                throw new InvalidLoginException("Login session has expired.");
            }

            // Acquire cookie credentials.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.AuthenticationService);
            CookieContainer cookies = new CookieContainer();
            request.CookieContainer = cookies;
            // Set-Cookie headers from the response are merged into this same container. The old
            // cookie is returned unchanged if the server does not replace it, which Login relies
            // on.
            cookies.Add(cookie);
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be set before the request stream is opened.
            request.ContentLength = this._authDataBytes.Length;
            request.Method = "POST";
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(this._authDataBytes, 0, this._authDataBytes.Length);
                stream.Close();
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    CookieCollection responseCookies = cookies.GetCookies(this.AuthenticationService);
                    // The first cookie matching the authentication URI becomes the session cookie.
                    _authenticatedCookie = responseCookies[0];
                    this.UpdateCookieTimeout();
                }
            }
        }

        /// <summary>
        /// Check that the server answers a ping.
        /// </summary>
        private bool IsServerAvailable(string host)
        {
            try
            {
                Ping pingSender = new Ping();
                // The TTL is 64, and fragmentation is allowed.
                PingOptions options = new PingOptions(64, false);
                // The payload is 32 bytes; only the reply status matters.
                byte[] buffer = Encoding.ASCII.GetBytes("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
                int timeout = 1000; // 1 second.

                PingReply reply = pingSender.Send(host, timeout, buffer, options);

                // Any failure, including an unresolvable host, counts as unavailable.
                return reply?.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                // Lets just return false from here.
                return false;
            }
        }

        private void UpdateCookieTimeout()
        {
            // With the default timeout, a response at 10:00 UTC moves the expiry to 10:30 UTC.
            this._authenticatedCookieExpiration = DateTime.UtcNow.AddMilliseconds(this._authenticationCookieTimeoutDuration);
        }

        #endregion // Rest Web Query Methods
    }
} // LORVIVIO.Interop.Bugstar namespace
