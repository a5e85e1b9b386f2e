using System;
using System.IO;
using System.Net;
using System.Text;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Extensions;

namespace LORVIVIO.Interop.Bugstar.Authentication
{
	public class CookieAuthenticator : IBugstarAuthenticator, IBugstarCookieSource
	{
		private readonly TimeSpan _authenticationCookieTimeout;
		private readonly ILog _log;
		private readonly Uri _restServiceUri;

		private byte[] _authDataBytes;
		private Cookie _authenticatedCookie;

		private DateTime _authenticatedCookieExpiration;

		/// <param name="log"></param>
		/// <param name="restServiceUri"></param>
		/// <param name="authenticationService"></param>
		/// <param name="authenticationCookieTimeout"></param>
		public CookieAuthenticator(ILog log, Uri restServiceUri, Uri authenticationService, TimeSpan authenticationCookieTimeout)
		{
			_log = log ?? throw new ArgumentNullException(nameof(log));
			_restServiceUri = restServiceUri ?? throw new ArgumentNullException(nameof(restServiceUri));
			AuthenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));

			_authenticationCookieTimeout = authenticationCookieTimeout;
		}

		/// <summary>
		/// Web REST Login service URL.
		/// </summary>
		public Uri AuthenticationService { get; }

		internal Cookie AuthenticatedCookie => _authenticatedCookie;

		#region IBugstarAuthenticator

		/// <param name="request"></param>
		public void AddAuthentication(HttpWebRequest request)
		{
			if (_authenticatedCookie == null)
				throw new InvalidLoginException("Not logged in!");

			// Expiry is tracked locally from the last refresh, not read from the cookie; on expiry
			// the session is refreshed with the saved form data.
			if (IsAuthenticationCookieExpired())
			{
				// _authDataBytes is set only by the username/password Login, so a session that
				// came from a ticket cannot be refreshed and must log in again.
				if (_authDataBytes == null)
				{
					_authenticatedCookie = null;
					throw new InvalidLoginException("Login session has expired.");
				}
				AcquireAuthenticatedCookie(_authenticatedCookie);
			}

			CookieContainer container = new CookieContainer();
			container.Add(_authenticatedCookie);
			request.CookieContainer = container;
		}

		public bool IsAuthenticated()
		{
			return (_authenticatedCookie != null);
		}

		/// <param name="bugstarTicket"></param>
		public bool Login(BugstarTicket bugstarTicket)
		{
			if (bugstarTicket == null)
				throw new ArgumentNullException(nameof(bugstarTicket));

			if (!bugstarTicket.IsValid)
			{
				_log.Warning("Given Bugstar Ticket is no longer valid.");
				return false;
			}

			// Issue "is authenticated" query
			var query = GetLoginQuery();

			try
			{
				query.QueryUri.LogServerAvailability(_log);

				var request = (HttpWebRequest)WebRequest.Create(query.QueryUri);
				request.Method = query.Method.ToString();
				request.Timeout = 60000;

				request.AddApplicationHeaders();
				request.EnableCorrectSecurityProtocols();

				CookieContainer container = new CookieContainer();
				container.Add(bugstarTicket.Cookie);
				request.CookieContainer = container;

				_log.Debug("REST request: {0}", request.RequestUri);

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					// Reaching the query URI without a redirect means the ticket's session was
					// accepted; a redirect to the login page means it was not.
					if (response.ResponseUri.Equals(query.QueryUri))
					{
						_authenticatedCookie = bugstarTicket.Cookie;
						_authenticatedCookieExpiration = bugstarTicket.ExpirationDateTime;
						return true;
					}
				}
			}
			catch (Exception)
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// Login to a bugstar service.
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <param name="domain"></param>
		public BugstarTicket Login(string username, string password, string domain)
		{
			//  GET to the REST Projects query.
			//  After request, server will return header SET-COOKIE:JSESSIONID=blahblah
			var query = this.GetLoginQuery();
			query.QueryUri.LogServerAvailability(_log);

			try
			{
				//Uri.UriSchemeFile requires all the parameters to be specified (host name, port number etc.). If not, 
				//the exception "Invalid URI: The URI cannot be interpreted. - For non Http schemes only ServicePoints/Credentials are interpreted" 
				//will be thrown. So we need to use the schema for the server instead.
				var request = (HttpWebRequest)WebRequest.Create(query.QueryUri);
				request.AddApplicationHeaders();
				request.EnableCorrectSecurityProtocols();

				request.Method = query.Method.ToString();
				request.Timeout = 60000;

				CookieContainer container = new CookieContainer();
				request.CookieContainer = container;

				_log.Debug("REST request: {0}", request.RequestUri);

				Cookie cookie;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					// The unauthenticated session cookie set on this first GET; if the server sets
					// none, the indexer throws.
					cookie = container.GetCookies(query.QueryUri)[0];
				}

				// Now acquire authenticated cookie
				string user = username;
				if (!String.IsNullOrEmpty(domain))
				{
					user = user + "@" + domain;
				}

				// Convert to string and store as binary data for later use
				user = Uri.EscapeDataString(user);
				String pw = Uri.EscapeDataString(password);

				String data = ("j_username=" + user + "&j_password=" + pw);
				// The form is URL-escaped first, so the characters are ASCII by the time they are
				// encoded.
				_authDataBytes = Encoding.ASCII.GetBytes(data);

				// Perform the login
				AcquireAuthenticatedCookie(cookie);

				// If the server returned the same cookie, the session was never authenticated, so
				// the credentials are rejected.
				if (cookie.Equals(_authenticatedCookie))
				{
					_authenticatedCookie = null;
					throw new InvalidLoginException("The rest login details provided were not valid.");
				}

				return BugstarTicket.Create(this._authenticatedCookie, _authenticatedCookieExpiration);
			}
			catch (WebException ex)
			{
				ex.ThrowBugstarSpecificExceptionIfKnown(query.QueryUri);

				throw;
			}

		}

		public void UpdateCookieTimeout()
		{
			// Expiry is counted from now in UTC, matching the UtcNow check in
			// IsAuthenticationCookieExpired.
			_authenticatedCookieExpiration = (DateTime.UtcNow + _authenticationCookieTimeout);
		}

		#endregion // IBugstarAuthenticator

		/// <summary>
		/// Property provider
		/// </summary>
		public Cookie GetAuthenticatedCookie()
		{
			return _authenticatedCookie;
		}

		/// <summary>
		/// Reauthentication the Bugstar Session: necessary every 24 hours.
		///   Request:
		///     POST to the authentication service (login.jsp)
		///     SET-COOKIE:JSESSIONID=blahblah
		///     Message name: j_username=&lt;user&gt;&amp;j_password=&lt;password&gt;
		///   Response:
		///     SET-COOKIE:JSESSIONID=authenticatedblahblah
		/// </summary>
		/// <param name="cookie"></param>
		private void AcquireAuthenticatedCookie(Cookie cookie)
		{
			AuthenticationService.LogServerAvailability(_log);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(AuthenticationService);
			request.EnableCorrectSecurityProtocols();
			request.AddApplicationHeaders();

			CookieContainer container = new CookieContainer();
			request.CookieContainer = container;
			container.Add(cookie);

			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = _authDataBytes.Length;
			request.Method = "POST";

			// Submit authentication request
			using (Stream dataStream = request.GetRequestStream())
			{
				dataStream.Write(_authDataBytes, 0, _authDataBytes.Length);
				dataStream.Close();

				// Get the response
				using (WebResponse response = request.GetResponse())
				{
					CookieCollection cookies = container.GetCookies(AuthenticationService);
					// Only the first cookie the login service returns is used.
					_authenticatedCookie = cookies[0];

					UpdateCookieTimeout();
				}
			}
		}

		private IRestQuery GetLoginQuery()
		{
			var querybuilder = new BugstarQueryBuilder(_restServiceUri)
			{ RelativeQuery = "Projects" };

			return querybuilder.ToQuery();
		}

		private bool IsAuthenticationCookieExpired()
		{
			return (_authenticatedCookieExpiration < DateTime.UtcNow);
		}
	}
}
