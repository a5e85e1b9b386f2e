using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Services.Deployment.Contracts.ServiceContracts;
using IServerDeploymentCachedQueryService = LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server.IDeploymentCachedQueryService;

namespace LORVIVIO.Services.Deployment.Clients
{
    /// <summary>
    /// Implements both the client-side and the server-side cached query contracts, so one instance
    /// can stand in wherever either interface is expected; every member only forwards to a channel
    /// from the base class.
    /// </summary>
    public class DeploymentCachedQueryClient : ConfigClientBase<IDeploymentCachedQueryService>,
        IDeploymentCachedQueryService, IServerDeploymentCachedQueryService
    {
        #region Constructor(s)
        /// <summary>
        /// Server, URI scheme and log are handed to the base class unchanged; this class keeps no
        /// state of its own.
        /// </summary>
        public DeploymentCachedQueryClient(IServer server, String uriScheme, ILog log)
            : base(server, uriScheme, log)
        {
        }

        #endregion // Constructor(s)

        #region Member IDeploymentCachedQueryService Methods

        #region Game Version Methods

        /// <summary>
        /// Gets the latest game versions from the cache (this will cache all available
        /// ones at the start up of the service).
        /// </summary>
        public List<GameBuildVersion> GetCachedGameVersions(String branch, Int32 count)
        {
            // The branch and count go over the wire as given; what an empty branch or a zero or
            // negative count yields is decided by the service.
            return (ExecuteClientAction(channel => channel.GetCachedGameVersions(branch, count)));
        }

        /// <summary>
        /// Asynchronously gets the latest game versions from the cache (this will cache
        /// all available ones at the start up of the service).
        /// </summary>
        public async Task<List<GameBuildVersion>> GetCachedGameVersionsAsync(
            String branch, Int32 count)
        {
            // The lambda returns the channel's task and ExecuteAsyncClientAction awaits it, so the
            // channel stays in use until the reply arrives rather than being handed back early.
            return (await ExecuteAsyncClientAction(channel =>
                channel.GetCachedGameVersionsAsync(branch, count)));
        }

        #endregion // Game Version Methods

        #region Tools Version Methods

        /// <summary>
        /// Gets the latest tools versions from the cache (this will cache all available
        /// ones at the start up of the service).
        /// </summary>
        public List<ToolsBuildVersion> GetCachedToolsVersions(String branch, Int32 count)
        {
            // Mirrors the game version query; the two differ only in the contract call and the
            // element type.
            return (ExecuteClientAction(channel => channel.GetCachedToolsVersions(branch, count)));
        }

        /// <summary>
        /// Asynchronously gets the latest tools versions from the cache (this will cache
        /// all available ones at the start up of the service).
        /// </summary>
        public async Task<List<ToolsBuildVersion>> GetCachedToolsVersionsAsync(
            String branch, Int32 count)
        {
            // Same pattern as the game version async call: the returned task is awaited here so
            // faults surface to the caller of this method.
            return (await ExecuteAsyncClientAction(channel =>
                channel.GetCachedToolsVersionsAsync(branch, count)));
        }

        #endregion // Tools Version Methods

        #region Package Version Methods

        /// <summary>
        /// Gets the latest package versions from the cache (this will cache all available
        /// ones at the start up of the service).
        /// </summary>
        public List<PackageBuildVersion> GetCachedLatestAvailablePackageVersions(
            String studio, Int32 count)
        {
            // Keyed by studio rather than branch, unlike the game and tools queries.
            return (ExecuteClientAction(channel => channel.GetCachedLatestAvailablePackageVersions(studio, count)));
        }

        /// <summary>
        /// Asynchronously gets the latest package versions from the cache (this will cache
        /// all available ones at the start up of the service).
        /// </summary>
        public async Task<List<PackageBuildVersion>> GetCachedLatestAvailablePackageVersionsAsync(
            String studio, Int32 count)
        {
            // Studio and count are captured by the lambda and sent unchanged.
            return (await ExecuteAsyncClientAction(channel =>
                channel.GetCachedLatestAvailablePackageVersionsAsync(studio, count)));
        }

        #endregion // Package Version Methods

        #region Smoketest Methods

        /// <summary>
        /// Gets the newest smoke test build version of the specified type or null upon failure.
        /// </summary>
        public StabilityBuildVersion GetCachedNewestStabilityBuildVersion(
            String branch, StabilityBuildType type)
        {
            // The result may be null, so callers must check it before use rather than relying on
            // an exception.
            return (ExecuteClientAction(channel => channel.GetCachedNewestStabilityBuildVersion(branch, type)));
        }

        /// <summary>
        /// Asynchronously gets the newest smoke test build version of the specified type or null upon failure.
        /// </summary>
        public async Task<StabilityBuildVersion> GetCachedNewestStabilityBuildVersionAsync(
            String branch, StabilityBuildType type)
        {
            // The awaited result can also be null, exactly as with the blocking call.
            return (await ExecuteAsyncClientAction(channel =>
                channel.GetCachedNewestStabilityBuildVersionAsync(branch, type)));
        }

        #endregion // Smoketest Methods

        #region Studio Proxy Changelist Methods

        /// <summary>
        /// Gets the studio proxy change list from the cache.
        /// </summary>
        public PerforceProxyChangelist GetCachedStudioProxyChangelist(String studio)
        {
            // Only the studio name keys this query; there is no count, so a single changelist
            // object comes back.
            return (ExecuteClientAction(channel => channel.GetCachedStudioProxyChangelist(studio)));
        }

        /// <summary>
        /// Asynchronously gets the studio proxy change list from the cache.
        /// </summary>
        public async Task<PerforceProxyChangelist> GetCachedStudioProxyChangelistAsync(String studio)
        {
            // Every async method follows the same shape, so a change to how channels are executed
            // belongs in the base class, not here.
            return (await ExecuteAsyncClientAction(channel =>
                channel.GetCachedStudioProxyChangelistAsync(studio)));
        }

        #endregion // Studio Proxy Changelist Methods

        #endregion // Member IDeploymentCachedQueryService Methods
    }
} // LORVIVIO.Services.Deployment.Clients namespace
