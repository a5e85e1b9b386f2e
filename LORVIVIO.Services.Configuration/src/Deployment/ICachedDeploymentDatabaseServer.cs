namespace LORVIVIO.Services.Configuration.Deployment
{
    using System;
    using System.Linq;

    /// <summary>
    /// Interface; all deployment services require the cache-refresh-rate
    /// elements (independent of where they are read from...).
    /// </summary>
    public interface ICachedDeploymentDatabaseServer : IDatabaseServer
    {
        /// <summary>
        /// Cache refresh (how often to load from the database).
        /// </summary>
        TimeSpan CacheRefreshTime { get; }
    }
}
