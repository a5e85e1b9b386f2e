using System;

namespace LORVIVIO.Interop.Bugstar.Authentication
{
    /// <summary>
    /// Wrapper that requires a successful login before requests can be made.
    /// </summary>
    /// <typeparam name="T">Generic typing to ensure the function provided is for the correct connection type.</typeparam>
    public class RequiredLoginBugstarAuthenticator<T> : IBugstarAuthenticator where T : class, IBugstarQueryService
    {
        private readonly IBugstarAuthenticator _cookieAuthenticator;
        private readonly T _correspondingConnection;
        private readonly Func<T, bool> _loginAction;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instance">The authenticator to wrap around.</param>
        /// <param name="correspondingConnection"></param>
        /// <param name="loginAction"></param>
        public RequiredLoginBugstarAuthenticator(IBugstarAuthenticator instance, T correspondingConnection, Func<T, bool> loginAction)
        {
            _cookieAuthenticator = instance ?? throw new ArgumentNullException(nameof(instance));

            _correspondingConnection = correspondingConnection ?? throw new ArgumentNullException(nameof(correspondingConnection));
            _loginAction = loginAction ?? throw new ArgumentNullException(nameof(loginAction));
        }

        /// <param name="request"></param>
        public void AddAuthentication(System.Net.HttpWebRequest request)
        {
            // if not valid, attempt login; if this fails: terminate.
            if (!IsAuthenticated() && !_loginAction(_correspondingConnection))
                throw new BugstarException("Login failed, cannot continue!");

            _cookieAuthenticator.AddAuthentication(request);
        }

        public bool IsAuthenticated()
        {
            return _cookieAuthenticator.IsAuthenticated();
        }
    }
}
