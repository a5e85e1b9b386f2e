// Stand-in for the deployment server's admin and query services: tools and game versions, game build tracking and
// smoketest consoles, kept in a DeploymentStore. Operations on data this stand-in does not keep (SDK, package,
// stability and automation versions, build events, sync tracking and statistics, proxies, console reservations)
// fail with a fault that says so.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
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
using LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server;

namespace DeploymentServer
{
    /// <summary>
    /// What the deployment admin and query services share. The hosts make an instance per call
    /// with the server and log (ConfigInstanceProvider); all instances share
    /// <see cref="DeploymentStore.Current"/>. Each contract has its own service class, so each
    /// gets its own host (Mono serves only the first HTTP endpoint of a host with several).
    /// </summary>
    public abstract class DeploymentServiceBase : ConfigService<IServer>
    {
        #region Constructor(s)
        protected DeploymentServiceBase(IServer server, ILog log)
            : base(server, log)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        protected DeploymentStore Store
        {
            get { return DeploymentStore.Current; }
        }
        #endregion // Properties

        #region Protected Methods
        protected static bool SameTools(ToolsBuildVersion a, ToolsBuildVersion b)
        {
            return a.Branch == b.Branch && a.MajorVersion == b.MajorVersion && a.MinorVersion == b.MinorVersion;
        }

        protected static bool SameGame(GameBuildVersion a, GameBuildVersion b)
        {
            return a.Branch == b.Branch && a.MajorVersion == b.MajorVersion && a.MinorVersion == b.MinorVersion;
        }

        protected static IEnumerable<ToolsBuildVersion> ToolsOrder(IEnumerable<ToolsBuildVersion> versions)
        {
            return DeploymentStore.InVersionOrder(versions, v => v.MajorVersion, v => v.MinorVersion);
        }

        protected static IEnumerable<GameBuildVersion> GameOrder(IEnumerable<GameBuildVersion> versions)
        {
            return DeploymentStore.InVersionOrder(versions, v => v.MajorVersion, v => v.MinorVersion);
        }

        protected static DateTime ParseTime(String time)
        {
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// Adds an item that is not stored yet; a second create of the same version is refused.
        /// </summary>
        protected void Add<T>(Func<DeploymentStore, List<T>> list, T item, Predicate<T> same, String what)
        {
            this.ExecuteAction(() => this.Store.Use(s =>
            {
                if (list(s).Exists(same))
                    throw new FaultException(String.Format("The {0} already exists.", what));
                list(s).Add(item);
            }));
        }

        /// <summary>
        /// Replaces a stored item; an update of a version that is not stored is refused.
        /// </summary>
        protected void Replace<T>(Func<DeploymentStore, List<T>> list, T item, Predicate<T> same, String what)
        {
            this.ExecuteAction(() => this.Store.Use(s =>
            {
                int index = list(s).FindIndex(same);
                if (index < 0)
                    throw new FaultException(String.Format("The {0} does not exist.", what));
                list(s)[index] = item;
            }));
        }

        /// <summary>
        /// Each operation that returns this fault throws it straight away. So in this stub, calls
        /// such as GetAllPackageVersions, GetLatestBuildEvents or GetLatestSyncs never return the
        /// list or record their contract declares. The client gets a FaultException instead, with
        /// this message as its reason.
        /// </summary>
        protected static FaultException NotKept()
        {
            return new FaultException("This operation's data is not kept by the stand-in deployment server.");
        }
        #endregion // Protected Methods
    }

    /// <summary>
    /// The deployment admin service.
    /// </summary>
    public class DeploymentAdminService : DeploymentServiceBase, IDeploymentAdminService
    {
        #region Constructor(s)
        public DeploymentAdminService(IServer server, ILog log)
            : base(server, log)
        {
        }
        #endregion // Constructor(s)

        #region IDeploymentAdminService Implementation
        public void CreateToolsVersion(ToolsBuildVersion toolVersion, string machineName)
        {
            Add(s => s.ToolsVersions, toolVersion, v => SameTools(v, toolVersion), "tools version");
        }

        public void UpdateToolsVersion(ToolsBuildVersion toolVersion, string machineName)
        {
            Replace(s => s.ToolsVersions, toolVersion, v => SameTools(v, toolVersion), "tools version");
        }

        public void DeleteToolsVersion(ToolsBuildVersion toolsVersion, string machineName)
        {
            this.Store.Use(s => s.ToolsVersions.RemoveAll(v => SameTools(v, toolsVersion)));
        }

        public void CreateGameVersion(GameBuildVersion gameVersion, string machineName)
        {
            Add(s => s.GameVersions, gameVersion, v => SameGame(v, gameVersion), "game version");
        }

        public void UpdateGameVersion(GameBuildVersion gameVersion, string machineName)
        {
            Replace(s => s.GameVersions, gameVersion, v => SameGame(v, gameVersion), "game version");
        }

        public void DeleteGameVersion(GameBuildVersion gameVersion, string machineName)
        {
            this.Store.Use(s => s.GameVersions.RemoveAll(v => SameGame(v, gameVersion)));
        }

        public void CreateBuildTracking(GameBuildTracking gameVersion)
        {
            gameVersion.Timestamp = DateTime.UtcNow;
            this.Store.Use(s =>
            {
                s.GameTracking.RemoveAll(t => t.Branch == gameVersion.Branch && t.MachineName == gameVersion.MachineName && t.Platform == gameVersion.Platform);
                s.GameTracking.Add(gameVersion);
            });
        }

        public void AddConsole(ConsoleInfo consoleInfo)
        {
            this.Store.Use(s =>
            {
                if (!s.Consoles.Any(c => c.Name == consoleInfo.Name))
                    s.Consoles.Add(consoleInfo);
            });
        }

        public void DeleteConsole(ConsoleInfo consoleInfo)
        {
            this.Store.Use(s => s.Consoles.RemoveAll(c => c.Name == consoleInfo.Name));
        }

        public List<ConsoleInfo> ReserveConsoles(ReserveConsolesRequest request)
        {
            // This stub does not reserve consoles. ReserveConsoles throws a fault instead of
            // returning the reserved consoles, and FreeConsoles below does the same. AddConsole,
            // DeleteConsole and GetAllConsoles still work on the stored console list.
            throw NotKept();
        }

        public void FreeConsoles(List<ConsoleInfo> consoles)
        {
            throw NotKept();
        }

        public void UpdateOrbisSDKVersion(PlatformSDKVersion version)
        {
            throw NotKept();
        }

        public void UpdateStadiaSDKVersion(PlatformSDKVersion version)
        {
            throw NotKept();
        }

        public void UpdateDurangoSDKVersion(PlatformSDKVersion version)
        {
            throw NotKept();
        }

        public void CreateOrbisSDKVersion(PlatformSDKVersion version)
        {
            throw NotKept();
        }

        public void CreateStadiaSDKVersion(PlatformSDKVersion version)
        {
            throw NotKept();
        }

        public void CreateDurangoSDKVersion(PlatformSDKVersion version)
        {
            throw NotKept();
        }

        public void CreatePackageVersion(PackageBuildVersion version)
        {
            throw NotKept();
        }

        public void UpdatePackageVersion(PackageBuildVersion version)
        {
            throw NotKept();
        }

        public void DeletePackageVersion(PackageBuildVersion version)
        {
            throw NotKept();
        }

        public void CreateStabilityVersion(StabilityBuildVersion version, string machineName)
        {
            throw NotKept();
        }

        public void DeleteStabilityVersion(StabilityBuildVersion version, string machineName)
        {
            throw NotKept();
        }

        public void UpdateStabilityVersion(StabilityBuildVersion version, string machineName)
        {
            throw NotKept();
        }

        public void CreateAutomationVersion(AutomationBuildVersion version, string machineName)
        {
            throw NotKept();
        }

        public void DeleteAutomationVersion(AutomationBuildVersion version, string machineName)
        {
            throw NotKept();
        }

        public void UpdateAutomationVersion(AutomationBuildVersion version, string machineName)
        {
            throw NotKept();
        }

        public void TrackSync(SyncEvent syncEvent)
        {
            throw NotKept();
        }

        public void TrackDetailedSync(DetailedSyncEvent syncEvent)
        {
            throw NotKept();
        }

        public void UpdateStudioProxyChangelist(string studio, uint changelist)
        {
            throw NotKept();
        }
        #endregion // IDeploymentAdminService Implementation
    }

    /// <summary>
    /// The deployment query service.
    /// </summary>
    public class DeploymentQueryService : DeploymentServiceBase, IDeploymentQueryService
    {
        #region Constructor(s)
        public DeploymentQueryService(IServer server, ILog log)
            : base(server, log)
        {
        }
        #endregion // Constructor(s)

        #region IDeploymentQueryService Implementation
        public List<ToolsBuildVersion> GetAllToolsVersionBranches()
        {
            return this.Store.Use(s => s.ToolsVersions.GroupBy(v => v.Branch).Select(g => ToolsOrder(g).Last()).ToList());
        }

        public List<ToolsBuildVersion> GetAllToolsVersions(String branch)
        {
            return this.Store.Use(s => ToolsOrder(s.ToolsVersions.Where(v => v.Branch == branch)).ToList());
        }

        public List<ToolsBuildVersion> GetToolsVersions(String branch, String count)
        {
            return this.Store.Use(s => ToolsOrder(s.ToolsVersions.Where(v => v.Branch == branch)).Reverse().Take(DeploymentStore.ParseNumber(count, nameof(count))).ToList());
        }

        public ToolsBuildVersion GetToolsVersionForGameVersion(String major, String minor, String branch)
        {
            // In this stub, two calls throw a fault instead of returning a result: this lookup of
            // the tools version that matches a game version, and GetAllGameVersionsForToolsVersion
            // below. Lookups by tools version alone or by game version alone still answer from the
            // store.
            throw NotKept();
        }

        public List<GameBuildVersion> GetAllGameVersionsForToolsVersion(String major, String minor, String branch)
        {
            throw NotKept();
        }

        public ToolsBuildVersion GetToolVersion(String major, String minor, String branch)
        {
            return this.Store.Use(s => s.ToolsVersions.FirstOrDefault(v => v.Branch == branch && v.MajorVersion == DeploymentStore.ParseNumber(major, nameof(major)) && v.MinorVersion == DeploymentStore.ParseNumber(minor, nameof(minor))));
        }

        public ToolsBuildVersion GetLatestDeployedToolsVersion(String branch)
        {
            return this.Store.Use(s => ToolsOrder(s.ToolsVersions.Where(v => v.Branch == branch && v.Deployed)).LastOrDefault());
        }

        public ToolsBuildVersion GetLatestToolsVersion(String branch)
        {
            return this.Store.Use(s => ToolsOrder(s.ToolsVersions.Where(v => v.Branch == branch)).LastOrDefault());
        }

        public List<GameBuildVersion> GetAllGameVersionBranches()
        {
            return this.Store.Use(s => s.GameVersions.GroupBy(v => v.Branch).Select(g => GameOrder(g).Last()).ToList());
        }

        public List<GameBuildVersion> GetAllGameVersions(String branch)
        {
            return this.Store.Use(s => GameOrder(s.GameVersions.Where(v => v.Branch == branch)).ToList());
        }

        public List<GameBuildVersion> GetGameVersions(String branch, String count)
        {
            return this.Store.Use(s => GameOrder(s.GameVersions.Where(v => v.Branch == branch)).Reverse().Take(DeploymentStore.ParseNumber(count, nameof(count))).ToList());
        }

        public GameBuildVersion GetGameVersion(String branch, String major, String minor)
        {
            return this.Store.Use(s => s.GameVersions.FirstOrDefault(v => v.Branch == branch && v.MajorVersion == DeploymentStore.ParseNumber(major, nameof(major)) && v.MinorVersion == DeploymentStore.ParseNumber(minor, nameof(minor))));
        }

        public GameBuildVersion GetLatestDeployedGameVersion(String branch)
        {
            return this.Store.Use(s => GameOrder(s.GameVersions.Where(v => v.Branch == branch && v.Deployed)).LastOrDefault());
        }

        public GameBuildVersion GetLatestGameVersion(String branch)
        {
            return this.Store.Use(s => GameOrder(s.GameVersions.Where(v => v.Branch == branch)).LastOrDefault());
        }

        public GameBuildVersion GetFirstUndeployedGameVersion(String branch)
        {
            return this.Store.Use(s =>
            {
                List<GameBuildVersion> versions = GameOrder(s.GameVersions.Where(v => v.Branch == branch)).ToList();
                int lastDeployed = versions.FindLastIndex(v => v.Deployed);
                return versions.Skip(lastDeployed + 1).FirstOrDefault(v => !v.Deployed);
            });
        }

        public List<GameBuildTracking> GetAllGameTracking(String branch, String timeFrom)
        {
            return this.Store.Use(s => s.GameTracking.Where(t => t.Branch == branch && t.Timestamp >= ParseTime(timeFrom)).ToList());
        }

        public List<GameBuildTracking> GetAllGameTrackingForPlatform(String platform, String branch)
        {
            return this.Store.Use(s => s.GameTracking.Where(t => t.Branch == branch && t.Platform == platform).ToList());
        }

        public List<GameBuildTracking> GetAllGameTrackingForMachine(String machine, String branch)
        {
            return this.Store.Use(s => s.GameTracking.Where(t => t.Branch == branch && t.MachineName == machine).ToList());
        }

        public List<GameBuildTracking> GetGameTrackingForMachine(String machine, String count, String branch)
        {
            return this.Store.Use(s => s.GameTracking.Where(t => t.Branch == branch && t.MachineName == machine).OrderByDescending(t => t.Timestamp).Take(DeploymentStore.ParseNumber(count, nameof(count))).ToList());
        }

        public GameBuildTracking GetGameTrackingForMachineAndPlatform(String machine, String platform, String branch)
        {
            return this.Store.Use(s => s.GameTracking.FirstOrDefault(t => t.Branch == branch && t.MachineName == machine && t.Platform == platform));
        }

        public List<GameBuildTracking> GetAllGameTrackingForAllMachines(String branch, String timeFrom)
        {
            return this.Store.Use(s => s.GameTracking.Where(t => t.Branch == branch && t.Timestamp >= ParseTime(timeFrom)).GroupBy(t => t.MachineName).Select(g => g.OrderBy(t => t.Timestamp).Last()).ToList());
        }

        public List<String> GetAllChangelistCutoffTypes()
        {
            // In this stub this call throws a fault instead of returning the list of changelist
            // cutoff type names that its contract declares.
            throw NotKept();
        }

        public List<ConsoleInfo> GetAllConsoles()
        {
            return this.Store.Use(s => s.Consoles.ToList());
        }

        public PlatformSDKVersion GetOrbisSDKVersion(String version)
        {
            throw NotKept();
        }

        public PlatformSDKVersion GetStadiaSDKVersion(String version)
        {
            throw NotKept();
        }

        public PlatformSDKVersion GetDurangoSDKVersion(String version)
        {
            throw NotKept();
        }

        public List<PlatformSDKVersion> GetAllOrbisSDKVersions()
        {
            throw NotKept();
        }

        public List<PlatformSDKVersion> GetAllStadiaSDKVersions()
        {
            throw NotKept();
        }

        public List<PlatformSDKVersion> GetAllDurangoSDKVersions()
        {
            throw NotKept();
        }

        public List<PackageBuildVersion> GetAllPackageVersions()
        {
            throw NotKept();
        }

        public List<PackageBuildVersion> GetAllPackageVersionsForStudio(String studio)
        {
            throw NotKept();
        }

        public PackageBuildVersion GetPackageVersion(String studio, String major, String minor)
        {
            throw NotKept();
        }

        public PackageBuildVersion GetLatestAvailablePackageVersion(String studio)
        {
            throw NotKept();
        }

        public List<PackageBuildVersion> GetLatestAvailablePackageVersions(String studio, String count)
        {
            throw NotKept();
        }

        public List<BuildEvent> GetLatestBuildEvents(String count, String eventTypeFilter)
        {
            throw NotKept();
        }

        public List<BuildEvent> GetLatestBuildEventsForBranch(String count, String eventTypeFilter, String branch)
        {
            throw NotKept();
        }

        public List<BuildEvent> GetLatestGameBuildEvents(String major, String minor, String branch, String count, String eventTypeFilter)
        {
            throw NotKept();
        }

        public List<BuildEvent> GetLatestToolsBuildEvents(String major, String minor, String branch, String count, String eventTypeFilter)
        {
            throw NotKept();
        }

        public List<BuildEvent> GetGameBuildEventsInRange(String from, String to, String major, String minor, String branch, String eventTypeFilter)
        {
            throw NotKept();
        }

        public List<BuildEvent> GetToolsBuildEventsInRange(String from, String to, String major, String minor, String branch, String eventTypeFilter)
        {
            throw NotKept();
        }

        public StabilityBuildVersion GetStabilityBuild(String branch, StabilityBuildType type, UInt32 sourceCodeCutoff)
        {
            throw NotKept();
        }

        public StabilityBuildVersion GetNewestStabilityBuild(String branch, StabilityBuildType type)
        {
            throw NotKept();
        }

        public StabilityBuildVersion GetNewestStabilityBuild2(String branch, String type)
        {
            throw NotKept();
        }

        public List<StabilityBuildVersion> GetNewestStabilityBuilds(String branch, StabilityBuildType type, UInt32 count)
        {
            throw NotKept();
        }

        public AutomationBuildVersion GetAutomationBuild(String branch, UInt32 major, UInt32 minor)
        {
            throw NotKept();
        }

        public List<AutomationBuildVersion> GetNewestAutomationBuilds(String branch, UInt32 count)
        {
            throw NotKept();
        }

        public List<AutomationBuildVersion> GetNewestAutomationBuildsByState(String branch, BuildState state, UInt32 count)
        {
            throw NotKept();
        }

        public SyncEvent GetLatestSyncForMachine(String machineName)
        {
            throw NotKept();
        }

        public IEnumerable<SyncEvent> GetLatestSyncs(Int32 count)
        {
            throw NotKept();
        }

        public IEnumerable<DetailedSyncEvent> GetLatestDetailedSyncs(Int32 count)
        {
            throw NotKept();
        }

        public IEnumerable<SyncEntry> GetMachineSyncState(String machineName)
        {
            throw NotKept();
        }

        public IEnumerable<SyncMachineState> GetLatestSyncStateForAllMachines(Int32 limit, Int32 offset)
        {
            throw NotKept();
        }

        public IEnumerable<SyncError> GetSyncErrorsBetweenTime(string from, string to)
        {
            throw NotKept();
        }

        public IEnumerable<SyncError> GetSyncErrorsForVersion(string major, string minor, string branch)
        {
            throw NotKept();
        }

        public IEnumerable<BuildSyncStats> GetMachineCurrentVersionSyncStats(String branch, String platform, Int32 limit)
        {
            throw NotKept();
        }

        public IEnumerable<BuildSyncStats> GetMachineCurrentReleasedVersionSyncStats(String branch, String platform, Int32 limit)
        {
            throw NotKept();
        }

        public IEnumerable<BuildSyncStats> GetUniqueUsersPerBuild(String branch, String platform, Int32 limit)
        {
            throw NotKept();
        }

        public IEnumerable<BuildSyncStats> GetSyncDurationByBuild(String branch, String platform, Int32 limit)
        {
            throw NotKept();
        }

        public PerforceProxyChangelist GetStudioProxyChangelist(String studio)
        {
            throw NotKept();
        }

        public IEnumerable<PerforceProxyChangelist> GetAllStudiosProxyChangelists()
        {
            throw NotKept();
        }

        public IDictionary<String, IDictionary<DateTime, Int32>> GetSyncDurationByDay(String branch, String platform, DateTime from, DateTime to)
        {
            throw NotKept();
        }
        #endregion // IDeploymentQueryService Implementation
    }
}
