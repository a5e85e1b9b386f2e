using System.Net;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Interface defining a service responsible for locating available cookies.
    /// </summary>
    public interface IBugstarCookieSource
    {
        /// <summary>
        /// Retrieves a cookie that is authenticated.
        /// </summary>
        /// <returns></returns>
        Cookie GetAuthenticatedCookie();
    }
}
