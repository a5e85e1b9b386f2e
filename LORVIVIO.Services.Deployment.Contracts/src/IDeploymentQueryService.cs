/*
 * Declares a WCF service contract whose operations each return a Task of version, tracking, SDK,
 * build event, stability, automation, sync or proxy data, and which extends a base contract of the
 * same simple name from the Server namespace. Clients and the hosting service share this
 * interface, and WCF exposes the inherited operations alongside the ones declared here. Most
 * filters, counts, times and version numbers travel as strings, so parsing and validating them is
 * left to the implementation. The smoketest, automation and tracking operations instead take typed
 * uint, int and enum arguments.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

using LORVIVIO.Services.Deployment.Contracts.DataContracts;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking;
using LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK;

namespace LORVIVIO.Services.Deployment.Contracts.ServiceContracts
{
    /// <summary>
    /// The Namespace value becomes the XML namespace of the contract and part of every operation's
    /// SOAP action, so changing it breaks clients generated against the current value. The base
    /// interface must be fully qualified because, inside this namespace, the simple name would
    /// resolve to the interface being declared, which C# rejects as a circular base.
    /// </summary>
    [ServiceContract(Namespace = @"http://schemas.gamestudio.example/2015/services/Deployment")]
    public interface IDeploymentQueryService : LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server.IDeploymentQueryService
    {
        #region Tools Operation Contracts

        /// <summary>
        /// For task-based methods, WCF names each operation after the method with its Async suffix
        /// removed, so this operation is GetAllToolsVersionBranches on the wire; renaming any
        /// method here changes the contract that clients see.
        /// </summary>
        [OperationContract]
        Task<List<ToolsBuildVersion>> GetAllToolsVersionBranchesAsync();

        [OperationContract]
        Task<List<ToolsBuildVersion>> GetAllToolsVersionsAsync(String branch);

        /// <summary>
        /// count arrives as a String rather than a number, so the contract accepts a value like
        /// "ten" and only the implementation can reject it.
        /// </summary>
        [OperationContract]
        Task<List<ToolsBuildVersion>> GetToolsVersionsAsync(String branch, String count);

        /// <summary>
        /// major, minor and branch together select one version, and because the return is a single
        /// object, a miss cannot be an empty list; it has to come back as null or as a fault.
        /// </summary>
        [OperationContract]
        Task<ToolsBuildVersion> GetToolsVersionForGameVersionAsync(String major, String minor, String branch);

        [OperationContract]
        Task<List<GameBuildVersion>> GetAllGameVersionsForToolsVersionAsync(String major, String minor, String branch);

        [OperationContract]
        Task<ToolsBuildVersion> GetToolVersionAsync(String major, String minor, String branch);

        [OperationContract]
        Task<ToolsBuildVersion> GetLatestDeployedToolsVersionAsync(String branch);

        [OperationContract]
        Task<ToolsBuildVersion> GetLatestToolsVersionAsync(String branch);

        #endregion // Tools Operation Contracts

        #region Game Operation Contracts

        [OperationContract]
        Task<List<GameBuildVersion>> GetAllGameVersionBranchesAsync();

        [OperationContract]
        Task<List<GameBuildVersion>> GetAllGameVersionsAsync(String branch);

        [OperationContract]
        Task<List<GameBuildVersion>> GetGameVersionsAsync(String branch, String count);

        [OperationContract]
        Task<GameBuildVersion> GetGameVersionAsync(String major, String minor, String branch);

        [OperationContract]
        Task<GameBuildVersion> GetFirstUndeployedGameVersionAsync(String branch);

        [OperationContract]
        Task<GameBuildVersion> GetLatestDeployedGameVersionAsync(String branch);

        [OperationContract]
        Task<GameBuildVersion> GetLatestGameVersionAsync(String branch);

        /// <summary>
        /// timeFrom is a String, so its date format is an agreement between caller and
        /// implementation that the contract itself does not enforce.
        /// </summary>
        [OperationContract]
        Task<List<GameBuildTracking>> GetAllGameTrackingAsync(String branch, String timeFrom);

        [OperationContract]
        Task<List<GameBuildTracking>> GetAllGameTrackingForPlatformAsync(String platform, String branch);

        [OperationContract]
        Task<List<GameBuildTracking>> GetAllGameTrackingForMachineAsync(String machine, String branch);

        [OperationContract]
        Task<List<GameBuildTracking>> GetGameTrackingForMachineAsync(String machine, String count, String branch);

        [OperationContract]
        Task<GameBuildTracking> GetGameTrackingForMachineAndPlatformAsync(String machine, String platform, String branch);

        [OperationContract]
        Task<List<GameBuildTracking>> GetAllGameTrackingForAllMachinesAsync(String branch, String timeFrom);

        [OperationContract]
        Task<List<ConsoleInfo>> GetAllConsolesAsync();

        /// <summary>
        /// Orbis, Stadia and Durango each have separate single-version and list operations rather
        /// than one operation with a platform argument, so supporting another platform means adding
        /// operations to this contract.
        /// </summary>
        [OperationContract]
        Task<PlatformSDKVersion> GetOrbisSDKVersionAsync(String version);

        [OperationContract]
        Task<PlatformSDKVersion> GetStadiaSDKVersionAsync(String version);

        [OperationContract]
        Task<PlatformSDKVersion> GetDurangoSDKVersionAsync(String version);

        [OperationContract]
        Task<List<PlatformSDKVersion>> GetAllOrbisSDKVersionsAsync();

        [OperationContract]
        Task<List<PlatformSDKVersion>> GetAllStadiaSDKVersionsAsync();

        [OperationContract]
        Task<List<PlatformSDKVersion>> GetAllDurangoSDKVersionsAsync();

        [OperationContract]
        Task<List<PackageBuildVersion>> GetAllPackageVersionsAsync();

        [OperationContract]
        Task<List<PackageBuildVersion>> GetAllPackageVersionsForStudioAsync(String studio);

        [OperationContract]
        Task<PackageBuildVersion> GetPackageVersionAsync(String studio, String major, String minor);

        [OperationContract]
        Task<PackageBuildVersion> GetLatestAvailablePackageVersionAsync(String studio);

        [OperationContract]
        Task<List<PackageBuildVersion>> GetLatestAvailablePackageVersionsAsync(String studio, String count);

        #endregion // Game Operation Contracts

        #region Build Event Operation Contracts

        /// <summary>
        /// Argument order differs across the build event operations: count comes first here, but
        /// after major, minor and branch in the game and tools variants, so positional callers must
        /// check each signature.
        /// </summary>
        [OperationContract]
        Task<List<BuildEvent>> GetLatestBuildEventsAsync(String count, String eventTypeFilter);

        [OperationContract]
        Task<List<BuildEvent>> GetLatestBuildEventsForBranchAsync(String count, String eventTypeFilter, String branch);

        [OperationContract]
        Task<List<BuildEvent>> GetLatestGameBuildEventsAsync(String major, String minor, String branch, String count, String eventTypeFilter);

        [OperationContract]
        Task<List<BuildEvent>> GetLatestToolsBuildEventsAsync(String major, String minor, String branch, String count, String eventTypeFilter);

        /// <summary>
        /// from and to are Strings, so their format and whether the bounds are inclusive are
        /// decided by the implementation, not by the contract.
        /// </summary>
        [OperationContract]
        Task<List<BuildEvent>> GetGameBuildEventsInRangeAsync(String from, String to, String major, String minor, String branch, String eventTypeFilter);

        [OperationContract]
        Task<List<BuildEvent>> GetToolsBuildEventsInRangeAsync(String from, String to, String major, String minor, String branch, String eventTypeFilter);

        #endregion // Build Event Operation Contracts

        #region Smoketest Operation Contracts

        /// <summary>
        /// sourceCodeCutoff is a uint, so a negative cutoff cannot be sent at all, unlike the
        /// string counts used elsewhere.
        /// </summary>
        [OperationContract]
        Task<StabilityBuildVersion> GetStabilityBuildAsync(String branch, StabilityBuildType type, uint sourceCodeCutoff);

        [OperationContract]
        Task<StabilityBuildVersion> GetNewestStabilityBuildAsync(String branch, StabilityBuildType type);

        /// <summary>
        /// This operation takes type as a String instead of StabilityBuildType. It needs a distinct
        /// method name because a WCF contract cannot hold two operations with the same name, and
        /// WCF does not allow overloading by parameter type.
        /// </summary>
        [OperationContract]
        Task<StabilityBuildVersion> GetNewestStabilityBuild2Async(String branch, String type);

        /// <summary>
        /// count is a uint here and in the automation operations, while the tracking operations
        /// below use int for their counts.
        /// </summary>
        [OperationContract]
        Task<List<StabilityBuildVersion>> GetNewestStabilityBuildsAsync(String branch, StabilityBuildType type, uint count);

        #endregion // Smoketest Operation Contracts
        
        #region Automation Operation Contracts

        [OperationContract]
        Task<AutomationBuildVersion> GetAutomationBuildAsync(String branch, uint major, uint minor);

        [OperationContract]
        Task<List<AutomationBuildVersion>> GetNewestAutomationBuildsAsync(String branch, uint count);

        [OperationContract]
        Task<List<AutomationBuildVersion>> GetNewestAutomationBuildsByStateAsync(String branch, BuildState state, uint count);

        #endregion // Automation Operation Contracts

        #region Tracking Operation Contracts

        [OperationContract]
        Task<SyncEvent> GetLatestSyncForMachineAsync(String machineName);
        /// <summary>
        /// Returning IEnumerable lets an implementation hand back a lazy sequence, but WCF
        /// enumerates it only while serializing the reply, after the method has completed. Any data
        /// source the sequence depends on must therefore still be usable at that point.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<SyncEvent>> GetLatestSyncsAsync(int count);
        [OperationContract]
        Task<IEnumerable<DetailedSyncEvent>> GetLatestDetailedSyncsAsync(int count);
        [OperationContract]
        Task<IEnumerable<SyncEntry>> GetMachineSyncStateAsync(String machineName);
        /// <summary>
        /// limit and offset form a page window over the results; both are int, so negative values
        /// pass the contract unchecked.
        /// </summary>
        [OperationContract]
        Task<IEnumerable<SyncMachineState>> GetLatestSyncStateForAllMachinesAsync(int limit, int offset);
        [OperationContract]
        Task<IEnumerable<SyncError>> GetSyncErrorsBetweenTimeAsync(String from, String to);
        [OperationContract]
        Task<IEnumerable<SyncError>> GetSyncErrorsForVersionAsync(String major, String minor, String branch);

        #endregion // Tracking Operation Contracts

        #region Proxy Perforce Operation Contracts

        /// <summary>
        /// studio is the only key, so each call returns one changelist, while the next operation
        /// returns a sequence in a single response.
        /// </summary>
        [OperationContract]
        Task<PerforceProxyChangelist> GetStudioProxyChangelistAsync(String studio);

        [OperationContract]
        Task<IEnumerable<PerforceProxyChangelist>> GetAllStudiosProxyChangelistsAsync();

        #endregion // Proxy Perforce Operation Contracts
    } // IDeploymentQueryService
} // LORVIVIO.Services.Deployment.Contracts.ServiceContracts
