using System;
using System.Linq;
using LORVIVIO.Configuration;

namespace LORVIVIO.Services.Configuration
{
    /// <summary>
    /// Helper methods that read optional settings from a server's environment.
    /// </summary>
    public static class IServerExtensions
    {
        // Environment keys
        private const String DefaultUriSchemeEnvironmentKey = "$(default_uri_scheme)";

        /// <summary>
        /// Get default URI scheme from the server's environment.
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        public static string GetDefaultUriScheme(this IServer server)
        {
            // A missing key is not an error here, so both ways a failed lookup can show up are
            // turned into null.
            try
            {
                // Try to environment substitute our default expanded uri
                // value.
                String UriScheme = server.Environment.Subst(DefaultUriSchemeEnvironmentKey);

                // If the substitution call failed it will return us our
                // input key.
                if (DefaultUriSchemeEnvironmentKey == UriScheme)
                    return (null);

                // At this point the key was substituted, so this is the configured scheme.
                return (UriScheme);
            }
            catch (ConfigurationException)
            {
                // Swallow - key is not required.
                return (null);
            }
        }
    }
}
