using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Statistics.Platform;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// Service that creates resource stats from files and syncs them with the 
    /// stats db.
    /// </summary>
    public class ResourceStatSyncService
    {
        #region Public Operators
        /// <summary>
        /// Creates resource stats for files matching the specified wildcard
        /// and sends them to the stats server.
        /// </summary>
        /// <param name="wildcard"></param>
        public void SyncStatsWildcard(string wildcard, IServer server)
        {
            LORVIVIO.Base.Logging.Log.Log__Message("Populating resourcing stats from wildcard {0}", wildcard);
            // Profiling covers both building the stats and uploading them, and is closed after the
            // client is disposed.
            LORVIVIO.Base.Logging.Log.Log__Profile("ResourceStatSyncService::SyncStatsWildcard");

            // All stats for the wildcard are built first, then sent in one call.
            List<ResourceStat> resourceStats = ResourceStatFactory.CreateResourceStats(wildcard);
            // The client is disposed once the single upload returns.
            using (ResourceStatClient client = new ResourceStatClient(server))
            {
                client.CreateResourceStats(resourceStats);
            }

            LORVIVIO.Base.Logging.Log.Log__ProfileEnd();
        }
        #endregion // Public Operators
    } // ResourceStatSyncService
}
