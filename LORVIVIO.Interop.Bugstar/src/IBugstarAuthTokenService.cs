using System;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Interface defining a service responsible for retrieving Bugstar authentication tokens.
    /// </summary>
    public interface IBugstarAuthTokenService
    {
        /// <summary>
        /// Returns the auth token for the current user
        /// </summary>
        String GetCurrentUserAuthToken();
    }
}
