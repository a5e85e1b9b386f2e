using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Deployment.Contracts.DataContracts;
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
using LORVIVIO.Services.Deployment.Contracts.ServiceContracts;

namespace LORVIVIO.Services.Deployment.Clients
{
    /// <summary>
    /// Client for the deployment query service. It implements both the client-side and the
    /// server-side IDeploymentQueryService contracts, so every public method here has to satisfy
    /// both. Each method sends one call through the channel that ConfigClientBase gives the lambda.
    /// No arguments are checked or converted on this side, so null, empty or malformed strings go
    /// to the service as they are.
    /// </summary>
    public class DeploymentQueryClient : ConfigClientBase<IDeploymentQueryService>, IDeploymentQueryService, Contracts.ServiceContracts.Server.IDeploymentQueryService
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DeploymentQueryClient"/> class using the specified server config.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="uriScheme"></param>
        /// <param name="log"></param>
        public DeploymentQueryClient(IServer server, String uriScheme, ILog log)
            : base(server, uriScheme, log)
        {
        }

        #region Tools

        /// <summary>
        /// Gets all of the latest versions of all of the tools across all the branches
        /// </summary>
        /// <returns></returns>
        public List<ToolsBuildVersion> GetAllToolsVersionBranches()
        {
            // Takes no branch argument, so the result spans every branch the service knows.
            return ExecuteClientAction(channel => channel.GetAllToolsVersionBranches());
        }

        /// <summary>
        /// Gets all of the latest version of the tools in the specific branch
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public List<ToolsBuildVersion> GetAllToolsVersions(String branch)
        {
            return ExecuteClientAction(channel => channel.GetAllToolsVersions(branch));
        }

        /// <summary>
        /// Gets a list of all supported tools build versions
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<ToolsBuildVersion> GetToolsVersions(String branch, String count)
        {
            // The count stays a string all the way to the channel. Parsing and range checks happen
            // only on the service side.
            return ExecuteClientAction(channel => channel.GetToolsVersions(branch, count));
        }

        /// <summary>
        /// Gets tools revision for the specified tools major/minor
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public ToolsBuildVersion GetToolVersion(String major, String minor, String branch)
        {
            return ExecuteClientAction(channel => channel.GetToolVersion(major, minor, branch));
        }

        /// <summary>
        /// Gets the latest deployed tools revision for the specified branch
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public ToolsBuildVersion GetLatestDeployedToolsVersion(String branch)
        {
            return ExecuteClientAction(channel => channel.GetLatestDeployedToolsVersion(branch));
        }

        /// <summary>
        /// Gets the latest tools revision for the specified branch
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public ToolsBuildVersion GetLatestToolsVersion(String branch)
        {
            return ExecuteClientAction(channel => channel.GetLatestToolsVersion(branch));
        }

        /// <summary>
        /// The major and minor arguments identify a game build. The call returns the tools build
        /// tied to it, not a tools version with that number.
        /// </summary>
        public ToolsBuildVersion GetToolsVersionForGameVersion(String major, String minor, String branch)
        {
            // The argument order (major, minor, branch) matches the channel signature exactly.
            // Reordering it here would silently query the wrong build.
            return ExecuteClientAction(channel => channel.GetToolsVersionForGameVersion(major, minor, branch));
        }

        #endregion

        #region Game

        public List<GameBuildVersion> GetGameVersions(String branch, String count)
        {
            // The count is passed as a string and is not parsed here, so a non-numeric value is
            // rejected or read by the service, not by this client.
            return ExecuteClientAction(channel => channel.GetGameVersions(branch, count));
        }

        /// <summary>
        /// The major and minor arguments identify a tools build. The result is every game build
        /// tied to it on the branch.
        /// </summary>
        public List<GameBuildVersion> GetAllGameVersionsForToolsVersion(String major, String minor, String branch)
        {
            return ExecuteClientAction(channel => channel.GetAllGameVersionsForToolsVersion(major, minor, branch));
        }

        /// <summary>
        /// Gets the first/latest undeployed game version for the specified branch
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public GameBuildVersion GetFirstUndeployedGameVersion(String branch)
        {
            return ExecuteClientAction(channel => channel.GetFirstUndeployedGameVersion(branch));
        }

        /// <summary>
        /// gets all of the latest game versions on all branches
        /// </summary>
        /// <returns></returns>
        public List<GameBuildVersion> GetAllGameVersionBranches()
        {
            return ExecuteClientAction(channel => channel.GetAllGameVersionBranches());
        }

        /// <summary>
        /// Gets the available builds on the specified branch
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public List<GameBuildVersion> GetAllGameVersions(String branch)
        {
            return ExecuteClientAction(channel => channel.GetAllGameVersions(branch));
        }

        /// <summary>
        /// Gets the specified build version details
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public GameBuildVersion GetGameVersion(String major, String minor, String branch)
        {
            return ExecuteClientAction(channel => channel.GetGameVersion(major, minor, branch));
        }

        /// <summary>
        /// Gets the latest available branch version that has been deployed
        /// </summary>
        /// <returns></returns>
        public GameBuildVersion GetLatestDeployedGameVersion(String branch)
        {
            return ExecuteClientAction(channel => channel.GetLatestDeployedGameVersion(branch));
        }

        /// <summary>
        /// Gets the latest branch version
        /// </summary>
        /// <returns></returns>
        public GameBuildVersion GetLatestGameVersion(String branch)
        {
            return ExecuteClientAction(channel => channel.GetLatestGameVersion(branch));
        }

        /// <summary>
        /// Gets a list of all supported tracked build version for the tools/engine
        /// </summary>
        /// <returns></returns>
        public List<GameBuildTracking> GetAllGameTracking(String branch, String timeFrom)
        {
            // The timeFrom argument is a string passed through unparsed, so its date format must
            // be whatever the service expects.
            return ExecuteClientAction(channel => channel.GetAllGameTracking(branch, timeFrom));
        }

        /// <summary>
        /// Gets a list of all supported tracked build version for the specified platform
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public List<GameBuildTracking> GetAllGameTrackingForPlatform(String platform, String branch)
        {
            return ExecuteClientAction(channel => channel.GetAllGameTrackingForPlatform(platform, branch));
        }

        /// <summary>
        /// Gets a list of all supported tracked build for a specified machine
        /// </summary>
        /// <param name="machine"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public List<GameBuildTracking> GetAllGameTrackingForMachine(String machine, String branch)
        {
            return ExecuteClientAction(channel => channel.GetAllGameTrackingForMachine(machine, branch));
        }

        /// <summary>
        /// Gets a list of "count" supported tracked build for a specified machine
        /// </summary>
        /// <param name="machine"></param>
        /// <param name="count"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public List<GameBuildTracking> GetGameTrackingForMachine(String machine, String count, String branch)
        {
            // Both the machine and the count are strings. The count limits the result on the
            // service side only.
            return ExecuteClientAction(channel => channel.GetGameTrackingForMachine(machine, count, branch));
        }

        /// <summary>
        /// Gets a single tracked build for a specified machine and platform
        /// </summary>
        /// <param name="machine"></param>
        /// <param name="platform"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public GameBuildTracking GetGameTrackingForMachineAndPlatform(String machine, String platform, String branch)
        {
            return ExecuteClientAction(channel => channel.GetGameTrackingForMachineAndPlatform(machine, platform, branch));
        }

        /// <summary>
        /// Gets a list of tracked build versions within a given timeframe
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="timeFrom"></param>
        /// <returns></returns>
        public List<GameBuildTracking> GetAllGameTrackingForAllMachines(String branch, String timeFrom)
        {
            // The timeFrom argument is sent as text, like in GetAllGameTracking, so the caller
            // must format it the way the service expects.
            return ExecuteClientAction(channel => channel.GetAllGameTrackingForAllMachines(branch, timeFrom));
        }

        #endregion

        #region SmokeTest

        /// <summary>
        /// Gets a list of all changelist cutoff types
        /// </summary>
        /// <returns></returns>
        public List<String> GetAllChangelistCutoffTypes()
        {
            return ExecuteClientAction(channel => channel.GetAllChangelistCutoffTypes());
        }
        
        /// <summary>
        /// Gets a list of all supported consoles
        /// </summary>
        /// <returns></returns>
        public List<ConsoleInfo> GetAllConsoles()
        {
            return ExecuteClientAction(channel => channel.GetAllConsoles());
        }

        /// <summary>
        /// Gets a specified orbis sdk version
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public PlatformSDKVersion GetOrbisSDKVersion(String version)
        {
            return ExecuteClientAction(channel=>channel.GetOrbisSDKVersion(version));
        }

        /// <summary>
        /// Gets a specified stadia sdk version
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public PlatformSDKVersion GetStadiaSDKVersion(String version)
        {
            return ExecuteClientAction(channel=>channel.GetStadiaSDKVersion(version));
        }

        /// <summary>
        /// Gets a specified durango sdk version
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public PlatformSDKVersion GetDurangoSDKVersion(String version)
        {
            return ExecuteClientAction(channel => channel.GetDurangoSDKVersion(version));
        }

        /// <summary>
        /// Gets a list of all installed orbis sdks
        /// </summary>
        /// <returns></returns>
        public List<PlatformSDKVersion> GetAllOrbisSDKVersions()
        {
            return ExecuteClientAction(channel => channel.GetAllOrbisSDKVersions());
        }

        /// <summary>
        /// Gets a list of all installed stadia sdks
        /// </summary>
        /// <returns></returns>
        public List<PlatformSDKVersion> GetAllStadiaSDKVersions()
        {
            return ExecuteClientAction(channel=>channel.GetAllStadiaSDKVersions());
        }

        /// <summary>
        /// Gets a list of all installed durango sdks
        /// </summary>
        /// <returns></returns>
        public List<PlatformSDKVersion> GetAllDurangoSDKVersions()
        {
            return ExecuteClientAction(channel => channel.GetAllDurangoSDKVersions());
        }

        #endregion

        #region SocialClub

        /// <summary>
        /// Gets a list of all latest package builds
        /// </summary>
        /// <returns></returns>
        public List<PackageBuildVersion> GetAllPackageVersions()
        {
            return ExecuteClientAction(channel => channel.GetAllPackageVersions());
        }

        /// <summary>
        /// Gets a list of all latest package builds for the specified studio
        /// </summary>
        /// <returns></returns>
        public List<PackageBuildVersion> GetAllPackageVersionsForStudio(String studio)
        {
            return ExecuteClientAction(channel => channel.GetAllPackageVersionsForStudio(studio));
        }

        /// <summary>
        /// Gets a specific package version
        /// </summary>
        /// <param name="studio"></param>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <returns></returns>
        public PackageBuildVersion GetPackageVersion(String studio, String major, String minor)
        {
            // The arguments here are in the order (studio, major, minor), which differs from the
            // (major, minor, branch) order used by the build queries.
            return ExecuteClientAction(channel => channel.GetPackageVersion(studio,major,minor));
        }

        /// <summary>
        /// Gets the latest available package version for the specified studio
        /// </summary>
        /// <param name="studio"></param>
        /// <returns></returns>
        public PackageBuildVersion GetLatestAvailablePackageVersion(String studio)
        {
            return ExecuteClientAction(channel => channel.GetLatestAvailablePackageVersion(studio));
        }
        
        /// <summary>
        /// Gets the latest available package versions for the specified studio
        /// </summary>
        /// <param name="studio"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<PackageBuildVersion> GetLatestAvailablePackageVersions(String studio,String count)
        {
            // The count is a string, forwarded without parsing.
            return ExecuteClientAction(channel => channel.GetLatestAvailablePackageVersions(studio, count));
        }

        #endregion 

        #region Events

        /// <summary>
        /// Gets a list of all the latest build events that were reported
        /// </summary>
        /// <param name="count"></param>
        /// <param name="eventTypeFilter"></param>
        /// <returns></returns>
        public List<BuildEvent> GetLatestBuildEvents(String count, String eventTypeFilter)
        {
            // The eventTypeFilter is a string interpreted by the service. This client does not
            // check it against any known event types.
            return ExecuteClientAction(channel => channel.GetLatestBuildEvents(count,eventTypeFilter));
        }

        /// <summary>
        /// Gets a list of all the latest build events that were reported for the specified branch
        /// </summary>
        /// <param name="count"></param>
        /// <param name="eventTypeFilter"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public List<BuildEvent> GetLatestBuildEventsForBranch(String count, String eventTypeFilter,String branch)
        {
            return ExecuteClientAction(channel => channel.GetLatestBuildEventsForBranch(count, eventTypeFilter,branch));
        }

        /// <summary>
        /// The argument order (major, minor, branch, count, filter) must match the channel, because
        /// all five are strings and a swap would still compile.
        /// </summary>
        public List<BuildEvent> GetLatestGameBuildEvents(String major, String minor, String branch, String count, String eventTypeFilter)
        {
            return ExecuteClientAction(channel => channel.GetLatestGameBuildEvents(major, minor, branch, count, eventTypeFilter));
        }

        public List<BuildEvent> GetLatestToolsBuildEvents(String major, String minor, String branch, String count, String eventTypeFilter)
        {
            return ExecuteClientAction(channel => channel.GetLatestToolsBuildEvents(major, minor, branch, count, eventTypeFilter));
        }

        /// <summary>
        /// The from and to arguments come first, ahead of the version arguments. All six are
        /// strings, so a wrong order still compiles and only shows up in the results.
        /// </summary>
        public List<BuildEvent> GetGameBuildEventsInRange(String from, String to, String major, String minor, String branch, String eventTypeFilter)
        {
            return ExecuteClientAction(channel => channel.GetGameBuildEventsInRange(from,to,major, minor, branch, eventTypeFilter));
        }

        /// <summary>
        /// Same argument layout as GetGameBuildEventsInRange, but for tools builds.
        /// </summary>
        public List<BuildEvent> GetToolsBuildEventsInRange(String from, String to, String major, String minor, String branch, String eventTypeFilter)
        {
            return ExecuteClientAction(channel => channel.GetToolsBuildEventsInRange(from, to, major, minor, branch, eventTypeFilter));
        }

        #endregion

        #region Smoketest Stability

        /// <summary>
        /// The sourceCodeCutoff argument is an unsigned value, so negative cutoffs cannot be
        /// expressed from this client.
        /// </summary>
        public StabilityBuildVersion GetStabilityBuild(String branch, StabilityBuildType type, uint sourceCodeCutoff)
        {
            return ExecuteClientAction(channel => channel.GetStabilityBuild(branch,type,sourceCodeCutoff));
        }

        public StabilityBuildVersion GetNewestStabilityBuild(String branch, StabilityBuildType type)
        {
            return ExecuteClientAction(channel => channel.GetNewestStabilityBuild(branch, type));
        }

        /// <summary>
        /// Same query as GetNewestStabilityBuild, but the build type is a free string instead of
        /// the StabilityBuildType enum. Values outside the enum's names are left for the service to
        /// accept or reject.
        /// </summary>
        public StabilityBuildVersion GetNewestStabilityBuild2(String branch,String type)
        {
            return ExecuteClientAction(channel => channel.GetNewestStabilityBuild2(branch, type));
        }

        /// <summary>
        /// Gets the newest stability builds
        /// </summary>
        /// <returns></returns>
        public List<StabilityBuildVersion> GetNewestStabilityBuilds(String branch, StabilityBuildType type,uint count)
        {
            // The count is a uint here, unlike the string counts in the version queries, so it is
            // range-checked by the type system only.
            return ExecuteClientAction(channel => channel.GetNewestStabilityBuilds(branch, type,count));
        }

        #endregion

        #region Automation

        /// <summary>
        /// Major and minor are UInt32 here, while the game and tools queries take them as strings.
        /// The two forms are not interchangeable at call sites.
        /// </summary>
        public AutomationBuildVersion GetAutomationBuild(String branch, UInt32 major, UInt32 minor)
        {
            return ExecuteClientAction(channel => channel.GetAutomationBuild(branch, major, minor));
        }

        /// <summary>
        /// Returns the list of newest automation builds
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<AutomationBuildVersion> GetNewestAutomationBuilds(String branch, UInt32 count)
        {
            return ExecuteClientAction(channel => channel.GetNewestAutomationBuilds(branch, count));
        }

        /// <summary>
        /// Returns the list of newest automation builds by state
        /// </summary>
        /// <param name="state"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<AutomationBuildVersion> GetNewestAutomationBuildsByState(String branch, BuildState state, UInt32 count)
        {
            // The state filter is the BuildState enum, serialised as part of the call.
            return ExecuteClientAction(channel => channel.GetNewestAutomationBuildsByState(branch, state, count));
        }

        #endregion

        #region Game Tracking

        /// <summary>
        /// Gets the latest sync event for a given machine
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public SyncEvent GetLatestSyncForMachine(String machineName)
        {
            return ExecuteClientAction(channel => channel.GetLatestSyncForMachine(machineName));
        }

        /// <summary>
        /// Gets the latest sync events for all machines, up to a given cutoff
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SyncEvent> GetLatestSyncs(int count)
        {
            // Unlike most list queries, the count here is an int, and the result is typed as
            // IEnumerable instead of List.
            return ExecuteClientAction(channel => channel.GetLatestSyncs(count));
        }

        /// <summary>
        /// Gets the latest sync event for all machines, up to a given cutoff
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public IEnumerable<DetailedSyncEvent> GetLatestDetailedSyncs(int count)
        {
            return ExecuteClientAction(channel => channel.GetLatestDetailedSyncs(count));
        }

        /// <summary>
        /// Returns the list of builds on a given machine
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public IEnumerable<SyncEntry> GetMachineSyncState(String machineName)
        {
            return ExecuteClientAction(channel => channel.GetMachineSyncState(machineName));
        }

        /// <summary>
        /// Returns a list of each machines latest sync.
        /// </summary>
        /// <param name="limit"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public IEnumerable<SyncMachineState> GetLatestSyncStateForAllMachines(int limit, int offset)
        {
            // Paging arguments: limit bounds the page size and offset skips entries. Both are
            // forwarded unchanged, so paging state is kept by the caller.
            return ExecuteClientAction(channel => channel.GetLatestSyncStateForAllMachines(limit, offset));
        }

        /// <summary>
        /// Gets sync errors between the specified times
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public IEnumerable<SyncError> GetSyncErrorsBetweenTime(String from, String to)
        {
            // The from and to arguments are raw strings, sent without being parsed into DateTime
            // first.
            return ExecuteClientAction(channel => channel.GetSyncErrorsBetweenTime(from, to));
        }

        /// <summary>
        /// Gets sync errors for a specific version
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SyncError> GetSyncErrorsForVersion(String major, String minor, String branch)
        {
            return ExecuteClientAction(channel => channel.GetSyncErrorsForVersion(major, minor, branch));
        }

        #endregion

        #region Game Tracking Statistics

        /// <summary>
        /// The limit is forwarded as an int with no check on this side.
        /// </summary>
        public IEnumerable<BuildSyncStats> GetMachineCurrentVersionSyncStats(String branch, String platform, int limit)
        {
            return ExecuteClientAction(channel => channel.GetMachineCurrentVersionSyncStats(branch, platform, limit));
        }

        /// <summary>
        /// Same shape as GetMachineCurrentVersionSyncStats, but it asks the service about released
        /// versions only.
        /// </summary>
        public IEnumerable<BuildSyncStats> GetMachineCurrentReleasedVersionSyncStats(String branch, String platform, int limit)
        {
            return ExecuteClientAction(channel => channel.GetMachineCurrentReleasedVersionSyncStats(branch, platform, limit));
        }

        /// <summary>
        /// The only query here that takes real DateTime bounds. The result is keyed first by string
        /// and then by day, with an int value per day.
        /// </summary>
        public IDictionary<String, IDictionary<DateTime, int>> GetSyncDurationByDay(String branch, String platform, DateTime from, DateTime to)
        {
            return ExecuteClientAction(channel => channel.GetSyncDurationByDay(branch, platform, from, to));
        }

        public IEnumerable<BuildSyncStats> GetUniqueUsersPerBuild(String branch, String platform, int limit)
        {
            return ExecuteClientAction(channel => channel.GetUniqueUsersPerBuild(branch, platform, limit));
        }

        public IEnumerable<BuildSyncStats> GetSyncDurationByBuild(String branch, String platform, int limit)
        {
            return ExecuteClientAction(channel => channel.GetSyncDurationByBuild(branch, platform, limit));
        }

        #endregion

        #region Proxy

        public PerforceProxyChangelist GetStudioProxyChangelist(String studio)
        {
            // Returns one changelist for the named studio. What an unknown studio yields is up to
            // the service.
            return ExecuteClientAction(channel => channel.GetStudioProxyChangelist(studio));
        }

        public IEnumerable<PerforceProxyChangelist> GetAllStudiosProxyChangelists()
        {
            return ExecuteClientAction(channel => channel.GetAllStudiosProxyChangelists());
        }

        #endregion

        #region Async Methods

        #region Tools

        /// <see cref="IDeploymentQueryService.GetFirstUndeployedGameVersionAsync"/>
        public async Task<GameBuildVersion> GetFirstUndeployedGameVersionAsync(String branch)
        {
            // This game query sits in the Tools region of the async block. Its sync counterpart is
            // in the Game region.
            return await ExecuteAsyncClientAction(channel => channel.GetFirstUndeployedGameVersionAsync(branch));
        }

        /// <see cref="IDeploymentQueryService.GetAllToolsVersionBranchesAsync"/>
        public async Task<List<ToolsBuildVersion>> GetAllToolsVersionBranchesAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllToolsVersionBranchesAsync());
        }

        /// <see cref="IDeploymentQueryService.GetAllToolsVersionsAsync"/>
        public async Task<List<ToolsBuildVersion>> GetAllToolsVersionsAsync(String branch)
        {
            // Each async wrapper awaits ExecuteAsyncClientAction, so exceptions from the channel
            // task surface at this await, not when the method is called.
            return await ExecuteAsyncClientAction(channel => channel.GetAllToolsVersionsAsync(branch));
        }

        /// <see cref="IDeploymentQueryService.GetToolsVersionsAsync"/>
        public async Task<List<ToolsBuildVersion>> GetToolsVersionsAsync(String branch, String count)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetToolsVersionsAsync(branch, count));
        }

        /// <see cref="IDeploymentQueryService.GetToolsVersionForGameVersionAsync"/>
        public async Task<ToolsBuildVersion> GetToolsVersionForGameVersionAsync(String major, String minor, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetToolsVersionForGameVersionAsync(major, minor, branch));
        }

        /// <see cref="IDeploymentQueryService.GetAllGameVersionsForToolsVersionAsync"/>
        public async Task<List<GameBuildVersion>> GetAllGameVersionsForToolsVersionAsync(String major, String minor, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllGameVersionsForToolsVersionAsync(major, minor, branch));
        }

        /// <see cref="IDeploymentQueryService.GetToolVersionAsync"/>
        public async Task<ToolsBuildVersion> GetToolVersionAsync(String major, String minor, String branch)
        {
            // The argument order (major, minor, branch) matches GetToolVersion and the channel.
            return await ExecuteAsyncClientAction(channel => channel.GetToolVersionAsync(major,minor,branch));
        }

        /// <see cref="IDeploymentQueryService.GetLatestDeployedToolsVersionAsync"/>
        public async Task<ToolsBuildVersion> GetLatestDeployedToolsVersionAsync(String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestDeployedToolsVersionAsync(branch));
        }

        /// <see cref="IDeploymentQueryService.GetLatestToolsVersionAsync"/>
        public async Task<ToolsBuildVersion> GetLatestToolsVersionAsync(String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestToolsVersionAsync(branch));
        }

        #endregion

        #region Game

        /// <see cref="IDeploymentQueryService.GetGameVersionsAsync"/>
        public async Task<List<GameBuildVersion>> GetGameVersionsAsync(String count, String branch)
        {
            // The parameters here are named (count, branch), but callers pass the branch first
            // and the count second, as for GetGameVersions and the contract. The values are
            // therefore forwarded in the order they arrive, which is (branch, count).
            return await ExecuteAsyncClientAction(channel => channel.GetGameVersionsAsync(count, branch));
        }

        /// <see cref="IDeploymentQueryService.GetAllGameVersionBranchesAsync"/>
        public async Task<List<GameBuildVersion>> GetAllGameVersionBranchesAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllGameVersionBranchesAsync());
        }

        /// <see cref="IDeploymentQueryService.GetAllGameVersionsAsync"/>
        public async Task<List<GameBuildVersion>> GetAllGameVersionsAsync(String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllGameVersionsAsync(branch));
        }

        /// <see cref="IDeploymentQueryService.GetGameVersionAsync"/>
        public async Task<GameBuildVersion> GetGameVersionAsync(String major, String minor, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetGameVersionAsync(major, minor, branch));
        }

        /// <see cref="IDeploymentQueryService.GetLatestDeployedGameVersionAsync"/>
        public async Task<GameBuildVersion> GetLatestDeployedGameVersionAsync(String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestDeployedGameVersionAsync(branch));
        }

        /// <see cref="IDeploymentQueryService.GetLatestGameVersionAsync"/>
        public async Task<GameBuildVersion> GetLatestGameVersionAsync(String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestGameVersionAsync(branch));
        }

        /// <see cref="IDeploymentQueryService.GetAllGameTrackingAsync"/>
        public async Task<List<GameBuildTracking>> GetAllGameTrackingAsync(String branch, String timeFrom)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllGameTrackingAsync(branch, timeFrom));
        }

        /// <see cref="IDeploymentQueryService.GetAllGameTrackingForPlatformAsync"/>
        public async Task<List<GameBuildTracking>> GetAllGameTrackingForPlatformAsync(String platform, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllGameTrackingForPlatformAsync(platform, branch));
        }

        /// <see cref="IDeploymentQueryService.GetAllGameTrackingForMachineAsync"/>
        public async Task<List<GameBuildTracking>> GetAllGameTrackingForMachineAsync(String machine, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllGameTrackingForMachineAsync(machine, branch));
        }

        /// <see cref="IDeploymentQueryService.GetGameTrackingForMachineAsync"/>
        public async Task<List<GameBuildTracking>> GetGameTrackingForMachineAsync(String machine, String count, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetGameTrackingForMachineAsync(machine, count, branch));
        }

        /// <see cref="IDeploymentQueryService.GetGameTrackingForMachineAndPlatformAsync"/>
        public async Task<GameBuildTracking> GetGameTrackingForMachineAndPlatformAsync(String machine, String platform, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetGameTrackingForMachineAndPlatformAsync(machine, platform, branch));
        }

        /// <see cref="IDeploymentQueryService.GetAllGameTrackingForAllMachinesAsync"/>
        public async Task<List<GameBuildTracking>> GetAllGameTrackingForAllMachinesAsync(String branch, String timeFrom)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllGameTrackingForAllMachinesAsync(branch, timeFrom));
        }


        #endregion

        #region SmokeTest

        /// <see cref="IDeploymentQueryService.GetAllConsolesAsync"/>
        public async Task<List<ConsoleInfo>> GetAllConsolesAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllConsolesAsync());
        }

        /// <see cref="IDeploymentQueryService.GetOrbisSDKVersionAsync"/>
        public async Task<PlatformSDKVersion> GetOrbisSDKVersionAsync(String version)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetOrbisSDKVersionAsync(version));
        }

        /// <see cref="IDeploymentQueryService.GetStadiaSDKVersionAsync"/>
        public async Task<PlatformSDKVersion> GetStadiaSDKVersionAsync(String version)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetStadiaSDKVersionAsync(version));
        }

        /// <see cref="IDeploymentQueryService.GetDurangoSDKVersionAsync"/>
        public async Task<PlatformSDKVersion> GetDurangoSDKVersionAsync(String version)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetDurangoSDKVersionAsync(version));
        }

        /// <see cref="IDeploymentQueryService.GetAllOrbisSDKVersionsAsync"/>
        public async Task<List<PlatformSDKVersion>> GetAllOrbisSDKVersionsAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllOrbisSDKVersionsAsync());
        }

        /// <see cref="IDeploymentQueryService.GetAllStadiaSDKVersionsAsync"/>
        public async Task<List<PlatformSDKVersion>> GetAllStadiaSDKVersionsAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllStadiaSDKVersionsAsync());
        }

        /// <see cref="IDeploymentQueryService.GetAllDurangoSDKVersionsAsync"/>
        public async Task<List<PlatformSDKVersion>> GetAllDurangoSDKVersionsAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllDurangoSDKVersionsAsync());
        }

        #endregion

        #region SocialClub

        /// <see cref="IDeploymentQueryService.GetAllPackageVersionsAsync"/>
        public async Task<List<PackageBuildVersion>> GetAllPackageVersionsAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllPackageVersionsAsync());
        }

        /// <see cref="IDeploymentQueryService.GetAllPackageVersionsForStudioAsync"/>
        public async Task<List<PackageBuildVersion>> GetAllPackageVersionsForStudioAsync(String studio)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllPackageVersionsForStudioAsync(studio));
        }

        /// <see cref="IDeploymentQueryService.GetPackageVersionAsync"/>
        public async Task<PackageBuildVersion> GetPackageVersionAsync(String studio, String majorVersion, String minorVersion)
        {
            // The argument names differ from GetPackageVersion, but the order (studio, major,
            // minor) is the same.
            return await ExecuteAsyncClientAction(channel => channel.GetPackageVersionAsync(studio, majorVersion, minorVersion));
        }

        /// <see cref="IDeploymentQueryService.GetLatestAvailablePackageVersionAsync"/>
        public async Task<PackageBuildVersion> GetLatestAvailablePackageVersionAsync(String studio)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestAvailablePackageVersionAsync(studio));
        }

        /// <see cref="IDeploymentQueryService.GetLatestAvailablePackageVersionsAsync"/>
        public async Task<List<PackageBuildVersion>> GetLatestAvailablePackageVersionsAsync(String studio, String count)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestAvailablePackageVersionsAsync(studio, count));
        }

        #endregion 

        #region Events

        /// <see cref="IDeploymentQueryService.GetLatestBuildEventsAsync"/>
        public async Task<List<BuildEvent>> GetLatestBuildEventsAsync(String count,String eventTypeFilter)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestBuildEventsAsync(count,eventTypeFilter));
        }

        /// <see cref="IDeploymentQueryService.GetLatestBuildEventsForBranchAsync"/>
        public async Task<List<BuildEvent>> GetLatestBuildEventsForBranchAsync(String count, String eventTypeFilter, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestBuildEventsForBranchAsync(count, eventTypeFilter, branch));
        }

        /// <see cref="IDeploymentQueryService.GetLatestGameBuildEventsAsync"/>
        public async Task<List<BuildEvent>> GetLatestGameBuildEventsAsync(String major, String minor, String branch, String count, String eventTypeFilter)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestGameBuildEventsAsync(major, minor, branch, count, eventTypeFilter));
        }

        /// <see cref="IDeploymentQueryService.GetLatestToolsBuildEventsAsync"/>
        public async Task<List<BuildEvent>> GetLatestToolsBuildEventsAsync(String major, String minor, String branch, String count, String eventTypeFilter)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestToolsBuildEventsAsync(major, minor, branch, count, eventTypeFilter));
        }

        
        /// <see cref="IDeploymentQueryService.GetGameBuildEventsInRangeAsync"/>
        public async Task<List<BuildEvent>> GetGameBuildEventsInRangeAsync(String from, String to,String major, String minor, String branch, String eventTypeFilter)
        {
            // Same six-string ordering as the sync GetGameBuildEventsInRange. A swap compiles but
            // queries the wrong range.
            return await ExecuteAsyncClientAction(channel => channel.GetGameBuildEventsInRangeAsync(from, to, major, minor, branch, eventTypeFilter));
        }

        /// <see cref="IDeploymentQueryService.GetToolsBuildEventsInRangeAsync"/>
        public async Task<List<BuildEvent>> GetToolsBuildEventsInRangeAsync(String from, String to, String major, String minor, String branch, String eventTypeFilter)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetToolsBuildEventsInRangeAsync(from, to, major, minor, branch, eventTypeFilter));
        }

        #endregion

        #region Smoketest Stability

        /// <see cref="IDeploymentQueryService.GetStabilityBuildAsync"/>
        public async Task<StabilityBuildVersion> GetStabilityBuildAsync(String branch, StabilityBuildType type, uint sourceCodeCutoff)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetStabilityBuildAsync(branch, type, sourceCodeCutoff));
        }

        /// <see cref="IDeploymentQueryService.GetNewestStabilityBuildAsync"/>
        public async Task<StabilityBuildVersion> GetNewestStabilityBuildAsync(String branch, StabilityBuildType type)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetNewestStabilityBuildAsync(branch, type));
        }

        /// <see cref="IDeploymentQueryService.GetNewestStabilityBuild2Async"/>
        public async Task<StabilityBuildVersion> GetNewestStabilityBuild2Async(String branch, String type)
        {
            // The type is a free string, as in GetNewestStabilityBuild2.
            return await ExecuteAsyncClientAction(channel => channel.GetNewestStabilityBuild2Async(branch, type));
        }

        /// <see cref="IDeploymentQueryService.GetNewestStabilityBuildsAsync"/>
        public async Task<List<StabilityBuildVersion>> GetNewestStabilityBuildsAsync(String branch, StabilityBuildType type, uint count)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetNewestStabilityBuildsAsync(branch, type, count));
        }

        #endregion

        #region Automation

        /// <see cref="IDeploymentQueryService.GetAutomationBuildAsync"/>
        public async Task<AutomationBuildVersion> GetAutomationBuildAsync(String branch, UInt32 major, UInt32 minor)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAutomationBuildAsync(branch, major, minor));
        }

        /// <see cref="IDeploymentQueryService.GetNewestAutomationBuildsAsync"/>
        public async Task<List<AutomationBuildVersion>> GetNewestAutomationBuildsAsync(String branch, UInt32 count)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetNewestAutomationBuildsAsync(branch, count));
        }

        /// <see cref="IDeploymentQueryService.GetNewestAutomationBuildsByStateAsync"/>
        public async Task<List<AutomationBuildVersion>> GetNewestAutomationBuildsByStateAsync(String branch, BuildState state, UInt32 count)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetNewestAutomationBuildsByStateAsync(branch, state, count));
        }

        #endregion

        #region Game Tracking

        /// <see cref="IDeploymentQueryService.GetLatestSyncForMachineAsync"/>
        public async Task<SyncEvent> GetLatestSyncForMachineAsync(String machineName)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestSyncForMachineAsync(machineName));
        }

        /// <see cref="IDeploymentQueryService.GetLatestSyncsAsync"/>
        public async Task<IEnumerable<SyncEvent>> GetLatestSyncsAsync(int count)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestSyncsAsync(count));
        }

        /// <see cref="IDeploymentQueryService.GetLatestDetailedSyncsAsync"/>
        public async Task<IEnumerable<DetailedSyncEvent>> GetLatestDetailedSyncsAsync(int count)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestDetailedSyncsAsync(count));
        }

        /// <see cref="IDeploymentQueryService.GetMachineSyncStateAsync"/>
        public async Task<IEnumerable<SyncEntry>> GetMachineSyncStateAsync(String machineName)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetMachineSyncStateAsync(machineName));
        }

        /// <see cref="IDeploymentQueryService.GetLatestSyncStateForAllMachinesAsync"/>
        public async Task<IEnumerable<SyncMachineState>> GetLatestSyncStateForAllMachinesAsync(int limit, int offset)
        {
            // The paging arguments are forwarded unchanged, as in the sync version.
            return await ExecuteAsyncClientAction(channel => channel.GetLatestSyncStateForAllMachinesAsync(limit, offset));
        }

        /// <see cref="IDeploymentQueryService.GetSyncErrorsBetweenTimeAsync"/>
        public async Task<IEnumerable<SyncError>> GetSyncErrorsBetweenTimeAsync(String from, String to)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetSyncErrorsBetweenTimeAsync(from, to));
        }

        /// <see cref="IDeploymentQueryService.GetSyncErrorsForVersionAsync"/>
        public async Task<IEnumerable<SyncError>> GetSyncErrorsForVersionAsync(String major, String minor, String branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetSyncErrorsForVersionAsync(major, minor, branch));
        }

        #endregion

        #region Proxy

        /// <see cref="IDeploymentQueryService.GetStudioProxyChangelistAsync"/>
        public async Task<PerforceProxyChangelist> GetStudioProxyChangelistAsync(String studio)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetStudioProxyChangelistAsync(studio));
        }

        /// <see cref="IDeploymentQueryService.GetAllStudiosProxyChangelistsAsync"/>
        public async Task<IEnumerable<PerforceProxyChangelist>> GetAllStudiosProxyChangelistsAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllStudiosProxyChangelistsAsync());
        }

        #endregion

        #endregion // Async Methods
    } // DeploymentQueryClient
}
