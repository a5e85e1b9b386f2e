/*
 * Decides whether connections from a given IP address should be ignored.
 */
using System.Net;

namespace LORVIVIO.Configuration.IgnoredConnectionSources
{
    public interface IIgnoredConnectionSourcesConfig
    {
        bool ShouldIgnoreConnectionsFrom(IPAddress address);
    }
}
