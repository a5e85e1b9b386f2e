/*
 * Declares the WCF contract for a lookup endpoint over deployment data: tools, game and package
 * build versions, per-machine build tracking and sync history, platform SDK versions, build
 * events, stability and automation builds, sync statistics and proxy changelists. Operations come
 * in two HTTP shapes. WebGet routes carry every value as a string path segment. WebInvoke
 * operations have no template and take typed parameters in a wrapped request body. The interface
 * holds no state and requires no call order. Each operation is an independent lookup, and parsing
 * or filtering of its string arguments is left to the implementing service.
 */
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Stats;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server
{
    /// <summary>
    /// The namespace becomes the XML namespace of the contract's messages and metadata, so clients
    /// generated against it must use the same value, and changing it breaks existing callers.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.gamestudio.example/2015/services/Deployment")]
    public interface IDeploymentQueryService
    {
        [OperationContract]
        [WebGet(UriTemplate = "/GetAllToolsVersionBranches/")]
        List<ToolsBuildVersion> GetAllToolsVersionBranches();

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllToolsVersions/{branch}")]
        List<ToolsBuildVersion> GetAllToolsVersions(String branch);

        /// <summary>
        /// Count arrives as a string because UriTemplate path variables bind only to string
        /// parameters, so converting it to a number is the implementation's job and the contract
        /// itself accepts any text there.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetToolsVersions/{branch}/{count}")]
        List<ToolsBuildVersion> GetToolsVersions(String branch, String count);

        /// <summary>
        /// Takes a game version's major and minor plus a branch, with branch as the last segment
        /// here but the first in GetGameVersion, so each URL must follow its own template's order.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetToolsVersionForGameVersion/{major}/{minor}/{branch}")]
        ToolsBuildVersion GetToolsVersionForGameVersion(String major, String minor, String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllGameVersionsForToolsVersion/{major}/{minor}/{branch}")]
        List<GameBuildVersion> GetAllGameVersionsForToolsVersion(String major, String minor, String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetToolVersion/{major}/{minor}/{branch}")]
        ToolsBuildVersion GetToolVersion(String major, String minor, String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestDeployedToolsVersion/{branch}")]
        ToolsBuildVersion GetLatestDeployedToolsVersion(String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestToolsVersion/{branch}")]
        ToolsBuildVersion GetLatestToolsVersion(String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllGameVersionBranches/")]
        List<GameBuildVersion> GetAllGameVersionBranches();

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllGameVersions/{branch}")]
        List<GameBuildVersion> GetAllGameVersions(String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetGameVersions/{branch}/{count}")]
        List<GameBuildVersion> GetGameVersions(String branch, String count);

        /// <summary>
        /// Branch comes first in this route and signature, while the tools version lookups put it
        /// last.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetGameVersion/{branch}/{major}/{minor}")]
        GameBuildVersion GetGameVersion(String branch, String major, String minor);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestDeployedGameVersion/{branch}")]
        GameBuildVersion GetLatestDeployedGameVersion(String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestGameVersion/{branch}")]
        GameBuildVersion GetLatestGameVersion(String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetFirstUndeployedGameVersion/{branch}")]
        GameBuildVersion GetFirstUndeployedGameVersion(String branch);

        /// <summary>
        /// Because timeFrom is a raw path segment, its date format is decided by the
        /// implementation, and a '/' inside it would split the segment unless encoded.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetAllGameTracking/{branch}/{timeFrom}")]
        List<GameBuildTracking> GetAllGameTracking(String branch, String timeFrom);

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllGameTrackingForPlatform/{platform}/{branch}")]
        List<GameBuildTracking> GetAllGameTrackingForPlatform(String platform, String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllGameTrackingForMachine/{machine}/{branch}")]
        List<GameBuildTracking> GetAllGameTrackingForMachine(String machine, String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetGameTrackingForMachine/{machine}/{count}/{branch}")]
        List<GameBuildTracking> GetGameTrackingForMachine(String machine, String count, String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetGameTrackingForMachineAndPlatform/{machine}/{platform}/{branch}")]
        GameBuildTracking GetGameTrackingForMachineAndPlatform(String machine, String platform, String branch);

        /// <summary>
        /// The route segment ends in Command while the method name does not, so callers must
        /// request /GetAllGameTrackingForAllMachinesCommand/... rather than a path built from the
        /// method name.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetAllGameTrackingForAllMachinesCommand/{branch}/{timeFrom}")]
        List<GameBuildTracking> GetAllGameTrackingForAllMachines(String branch, String timeFrom);

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllChangelistCutoffTypes/")]
        List<String> GetAllChangelistCutoffTypes();

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllConsoles/")]
        List<ConsoleInfo> GetAllConsoles();

        /// <summary>
        /// This single-version route and the parameterless list route below share a prefix, and
        /// UriTemplate tells them apart by whether a version segment follows; the same pattern
        /// repeats for the other two SDK families.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/OrbisSDKVersions/{version}")]
        PlatformSDKVersion GetOrbisSDKVersion(String version);

        [OperationContract]
        [WebGet(UriTemplate = "/StadiaSDKVersions/{version}")]
        PlatformSDKVersion GetStadiaSDKVersion(String version);

        [OperationContract]
        [WebGet(UriTemplate = "/DurangoSDKVersions/{version}")]
        PlatformSDKVersion GetDurangoSDKVersion(String version);

        [OperationContract]
        [WebGet(UriTemplate = "/OrbisSDKVersions/")]
        List<PlatformSDKVersion> GetAllOrbisSDKVersions();

        [OperationContract]
        [WebGet(UriTemplate = "/StadiaSDKVersions/")]
        List<PlatformSDKVersion> GetAllStadiaSDKVersions();

        [OperationContract]
        [WebGet(UriTemplate = "/DurangoSDKVersions/")]
        List<PlatformSDKVersion> GetAllDurangoSDKVersions();

        /// <summary>
        /// PackageVersions has three routes, with zero, one and three variables, and the number of
        /// segments in the request picks which package operation handles it.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/PackageVersions/")]
        List<PackageBuildVersion> GetAllPackageVersions();

        [OperationContract]
        [WebGet(UriTemplate = "/PackageVersions/{studio}")]
        List<PackageBuildVersion> GetAllPackageVersionsForStudio(String studio);

        [OperationContract]
        [WebGet(UriTemplate = "/PackageVersions/{studio}/{major}/{minor}")]
        PackageBuildVersion GetPackageVersion(String studio, String major, String minor);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestAvailablePackageVersion/{studio}")]
        PackageBuildVersion GetLatestAvailablePackageVersion(String studio);

        /// <summary>
        /// The route reads GetLatestPackageVersions, not the method name
        /// GetLatestAvailablePackageVersions, so clients must use the template path.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestPackageVersions/{studio}/{count}")]
        List<PackageBuildVersion> GetLatestAvailablePackageVersions(String studio, String count);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestBuildEvents/{count}/{eventTypeFilter}")]
        List<BuildEvent> GetLatestBuildEvents(String count, String eventTypeFilter);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestBuildEventsForBranch/{count}/{eventTypeFilter}/{branch}")]
        List<BuildEvent> GetLatestBuildEventsForBranch(String count, String eventTypeFilter, String branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestGameBuildEvents/{major}/{minor}/{branch}/{count}/{eventTypeFilter}")]
        List<BuildEvent> GetLatestGameBuildEvents(String major, String minor, String branch, String count, String eventTypeFilter);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestToolsBuildEvents/{major}/{minor}/{branch}/{count}/{eventTypeFilter}")]
        List<BuildEvent> GetLatestToolsBuildEvents(String major, String minor, String branch, String count, String eventTypeFilter);

        /// <summary>
        /// Both from and to come as strings ahead of the version and branch, and all six segments
        /// must be supplied in exactly this order for the template to match.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetGameBuildEventsInRange/{from}/{to}/{major}/{minor}/{branch}/{eventTypeFilter}")]
        List<BuildEvent> GetGameBuildEventsInRange(String from, String to, String major, String minor, String branch, String eventTypeFilter);

        [OperationContract]
        [WebGet(UriTemplate = "/GetToolsBuildEventsInRange/{from}/{to}/{major}/{minor}/{branch}/{eventTypeFilter}")]
        List<BuildEvent> GetToolsBuildEventsInRange(String from, String to, String major, String minor, String branch, String eventTypeFilter);

        /// <summary>
        /// With no UriTemplate, WebInvoke defaults to POST at a path named after the method.
        /// Wrapped body style lets several typed parameters (a string, an enum and a UInt32) travel
        /// in one body as members named after the parameters, whereas a bare style would allow only
        /// one body parameter.
        /// </summary>
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        StabilityBuildVersion GetStabilityBuild(String branch, StabilityBuildType type, UInt32 sourceCodeCutoff);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        StabilityBuildVersion GetNewestStabilityBuild(String branch, StabilityBuildType type);

        /// <summary>
        /// This is the GET counterpart of GetNewestStabilityBuild. Path variables must be strings,
        /// so the stability type arrives as text and the implementation must convert it to
        /// StabilityBuildType and decide what to do with an unknown name.
        /// </summary>
        [WebGet(UriTemplate = "/GetNewestStabilityBuild2/{branch}/{type}")]
        [OperationContract]
        StabilityBuildVersion GetNewestStabilityBuild2(String branch, String type);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        List<StabilityBuildVersion> GetNewestStabilityBuilds(String branch, StabilityBuildType type, UInt32 count);

        /// <summary>
        /// Unlike the WebGet version lookups, major and minor are typed UInt32 here, so a
        /// non-numeric or negative value is rejected while the body is deserialized, before the
        /// operation runs.
        /// </summary>
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        AutomationBuildVersion GetAutomationBuild(String branch, UInt32 major, UInt32 minor);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        List<AutomationBuildVersion> GetNewestAutomationBuilds(String branch, UInt32 count);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        List<AutomationBuildVersion> GetNewestAutomationBuildsByState(String branch, BuildState state, UInt32 count);

        #region Build Tracking

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        SyncEvent GetLatestSyncForMachine(String machineName);

        /// <summary>
        /// The result is declared as IEnumerable, so the serializer enumerates it while writing the
        /// reply, and a lazily built sequence is evaluated after the method has returned.
        /// </summary>
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IEnumerable<SyncEvent> GetLatestSyncs(Int32 count);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IEnumerable<DetailedSyncEvent> GetLatestDetailedSyncs(Int32 count);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IEnumerable<SyncEntry> GetMachineSyncState(String machineName);

        /// <summary>
        /// Limit and offset are signed Int32 paging values, and any range check on them happens in
        /// the implementation.
        /// </summary>
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IEnumerable<SyncMachineState> GetLatestSyncStateForAllMachines(Int32 limit, Int32 offset);

        /// <summary>
        /// Here from and to are strings, while GetSyncDurationByDay takes DateTime values, because
        /// this operation is a WebGet route and path variables bind only to strings.
        /// </summary>
        [WebGet(UriTemplate = "/GetSyncErrorsBetweenTime/{from}/{to}")]
        [OperationContract]
        IEnumerable<SyncError> GetSyncErrorsBetweenTime(string from, string to);

        [WebGet(UriTemplate = "/GetSyncErrorsForVersion/{major}/{minor}/{branch}")]
        [OperationContract]
        IEnumerable<SyncError> GetSyncErrorsForVersion(string major, string minor, string branch);

        #endregion Build Tracking

        #region Build Tracking Stats

        /// <summary>
        /// Branch, platform and limit travel as named members of the wrapped POST body, so renaming
        /// a parameter changes the body that clients must send.
        /// </summary>
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IEnumerable<BuildSyncStats> GetMachineCurrentVersionSyncStats(String branch, String platform, Int32 limit);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IEnumerable<BuildSyncStats> GetMachineCurrentReleasedVersionSyncStats(String branch, String platform, Int32 limit);

        /// <summary>
        /// Returns a nested map keyed first by string and then by day. The DateTime bounds can be
        /// typed because they come in the body rather than in a path segment.
        /// </summary>
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IDictionary<String, IDictionary<DateTime, Int32>> GetSyncDurationByDay(String branch, String platform, DateTime from, DateTime to);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IEnumerable<BuildSyncStats> GetUniqueUsersPerBuild(String branch, String platform, Int32 limit);

        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [OperationContract]
        IEnumerable<BuildSyncStats> GetSyncDurationByBuild(String branch, String platform, Int32 limit);

        #endregion Build Tracking Stats

        #region Proxies

        /// <summary>
        /// Studio is a single path segment, so a studio value containing '/' must be escaped to
        /// reach this operation.
        /// </summary>
        [WebGet(UriTemplate = "/GetStudioProxyChangelist/{studio}")]
        [OperationContract]
        PerforceProxyChangelist GetStudioProxyChangelist(String studio);

        /// <summary>
        /// This template has no trailing slash, unlike the other parameterless routes such as
        /// /GetAllConsoles/.
        /// </summary>
        [WebGet(UriTemplate = "/GetAllStudiosProxyChangelists")]
        [OperationContract]
        IEnumerable<PerforceProxyChangelist> GetAllStudiosProxyChangelists();

        #endregion
    } // IDeploymentQueryService
} // LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server
