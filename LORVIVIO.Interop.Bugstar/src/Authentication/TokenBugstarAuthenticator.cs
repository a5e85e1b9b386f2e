using System;
using System.Net;

namespace LORVIVIO.Interop.Bugstar.Authentication
{
    /// <summary>
    /// Bearer token authenticator for bugstar http requests.
    /// </summary>
    public class TokenBugstarAuthenticator : IBugstarAuthenticator
    {
        /// <summary>
        /// The service used to get/retrieve auth tokens.
        /// </summary>
        private readonly IBugstarAuthTokenService _bugstarAuthTokenService;

        /// <summary>
        /// Whether a token has been fetched at least once.
        /// </summary>
        private bool _tokenInitiallyFetched;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bugstarAuthTokenService">The authentication token service to be used.</param>
        public TokenBugstarAuthenticator(IBugstarAuthTokenService bugstarAuthTokenService)
        {
            // A null service is rejected here so that a missing dependency fails at construction
            // rather than on the first request.
            this._bugstarAuthTokenService = bugstarAuthTokenService
                ?? throw new ArgumentNullException(nameof(bugstarAuthTokenService));
        }

        #region AuthenticationHelper implementation

        /// <see cref="IBugstarAuthenticator.AddAuthentication(HttpWebRequest)"/>
        public void AddAuthentication(HttpWebRequest request)
        {
            // The token is fetched again for every request, so each request carries whatever the
            // service currently returns.
            request.Headers.Add("Authorization", "Bearer " + GetToken());
        }

        /// <summary>
        /// Fetching a token marks the authenticator as initialised, even when the service returns
        /// an empty token.
        /// </summary>
        public string GetToken()
        {
            var token = this._bugstarAuthTokenService.GetCurrentUserAuthToken();
            // The flag is set only after the service call returns, so a call that throws leaves
            // the authenticator unauthenticated.
            _tokenInitiallyFetched = true;
            return token;
        }

        /// <see cref="IBugstarAuthenticator.IsAuthenticated()"/>
        public bool IsAuthenticated()
        {
            // This only reports that a fetch has happened once; it does not check that the token
            // is still accepted.
            return _tokenInitiallyFetched;
        }

        #endregion // AuthenticationHelper implementation
    }
}
