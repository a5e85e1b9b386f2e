using LORVIVIO.Configuration;
using System.Net;

namespace LORVIVIO.Interop.Bugstar.Authentication
{
    /// <summary>
    /// Interface defining an object capable of adding
    /// authentication to a http request to authenticate against
    /// bugstar services (REST and Attachment).
    /// </summary>
    public interface IBugstarAuthenticator
    {
        /// <summary>
        /// Add Authentication to outgoing request
        /// </summary>
        void AddAuthentication(HttpWebRequest request);

        /// <summary>
        /// Returns true iff the authenticator has completed initialisation.
        /// </summary>
        bool IsAuthenticated();
    }
}
