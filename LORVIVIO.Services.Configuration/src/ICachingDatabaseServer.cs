using System;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// A database server with caching options.
    /// </summary>
    public interface ICachingDatabaseServer : IDatabaseServer
    {
        /// <summary>
        /// Flag indicating whether to use level two cache.
        /// </summary>
        bool UseL2Cache { get; }

        /// <summary>
        /// Flag indicating whether to use database server's query cache.
        /// </summary>
        bool UseQueryCache { get; }

        /// <summary>
        /// Cache provider class name (optional).
        /// </summary>
        String CacheProvider { get; }
    }

} // LORVIVIO.Services.Configuration namespace
