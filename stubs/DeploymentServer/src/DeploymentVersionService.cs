// Stand-in for the deployment server's deployment version service (the older contract that
// LORVIVIO.Deployment.Consumers talks to): tools and game versions and game build tracking, kept in a
// DeploymentStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Deployment.Common.ServiceContract;
using LORVIVIO.Model.Deployment.Game;
using LORVIVIO.Model.Deployment.Tools;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;

namespace DeploymentServer
{
    /// <summary>
    /// The deployment version service; versions are known by major and minor version, build
    /// tracking by machine and platform.
    /// </summary>
    public class DeploymentVersionService : ConfigService<IServer>, IDeploymentVersionService
    {
        #region Constructor(s)
        public DeploymentVersionService(IServer server, ILog log)
            : base(server, log)
        {
        }
        #endregion // Constructor(s)

        #region IDeploymentVersionService Implementation
        public void CreateToolsVersion(ToolsVersion toolVersion)
        {
            Store(s =>
            {
                if (s.ModelToolsVersions.Exists(v => SameVersion(v, toolVersion)))
                    throw new FaultException("The tools version already exists.");
                s.ModelToolsVersions.Add(toolVersion);
            });
        }

        public void UpdateToolsVersion(ToolsVersion toolVersion)
        {
            Store(s =>
            {
                int index = s.ModelToolsVersions.FindIndex(v => SameVersion(v, toolVersion));
                if (index < 0)
                    throw new FaultException("The tools version does not exist.");
                s.ModelToolsVersions[index] = toolVersion;
            });
        }

        public void CreateGameVersion(GameBuildVersion gameVersion)
        {
            Store(s =>
            {
                if (s.ModelGameVersions.Exists(v => SameVersion(v, gameVersion)))
                    throw new FaultException("The game version already exists.");
                s.ModelGameVersions.Add(gameVersion);
            });
        }

        public void UpdateGameVersion(GameBuildVersion gameVersion)
        {
            Store(s =>
            {
                int index = s.ModelGameVersions.FindIndex(v => SameVersion(v, gameVersion));
                if (index < 0)
                    throw new FaultException("The game version does not exist.");
                s.ModelGameVersions[index] = gameVersion;
            });
        }

        public void DeleteGameVersion(GameBuildVersion gameVersion)
        {
            Store(s => s.ModelGameVersions.RemoveAll(v => SameVersion(v, gameVersion)));
        }

        public void CreateBuildTracking(GameBuildTracking gameVersion)
        {
            Store(s =>
            {
                s.ModelGameTracking.RemoveAll(t => t.MachineName == gameVersion.MachineName && t.Platform == gameVersion.Platform);
                s.ModelGameTracking.Add(gameVersion);
            });
        }

        public List<ToolsVersion> GetAllToolsVersions()
        {
            return Query(s => ToolsOrder(s.ModelToolsVersions).ToList());
        }

        public List<ToolsVersion> GetAllToolsVersionsForGameVersion(String major, String minor)
        {
            int gameMajor = DeploymentStore.ParseNumber(major, nameof(major));
            int gameMinor = DeploymentStore.ParseNumber(minor, nameof(minor));
            return Query(s => ToolsOrder(s.ModelToolsVersions.Where(v => v.GameMajorVersion == gameMajor && v.GameMinorVersion == gameMinor)).ToList());
        }

        public List<ToolsVersion> GetAllToolsVersionsForMajorGameVersion(String major)
        {
            int gameMajor = DeploymentStore.ParseNumber(major, nameof(major));
            return Query(s => ToolsOrder(s.ModelToolsVersions.Where(v => v.GameMajorVersion == gameMajor)).ToList());
        }

        public ToolsVersion GetToolVersion(String major, String minor)
        {
            int toolsMajor = DeploymentStore.ParseNumber(major, nameof(major));
            int toolsMinor = DeploymentStore.ParseNumber(minor, nameof(minor));
            return Query(s => s.ModelToolsVersions.FirstOrDefault(v => v.MajorVersion == toolsMajor && v.MinorVersion == toolsMinor));
        }

        public List<GameBuildVersion> GetAllGameVersions()
        {
            return Query(s => DeploymentStore.InVersionOrder(s.ModelGameVersions, v => v.MajorVersion, v => v.MinorVersion).ToList());
        }

        public GameBuildVersion GetGameVersion(String major, String minor)
        {
            int gameMajor = DeploymentStore.ParseNumber(major, nameof(major));
            int gameMinor = DeploymentStore.ParseNumber(minor, nameof(minor));
            return Query(s => s.ModelGameVersions.FirstOrDefault(v => v.MajorVersion == gameMajor && v.MinorVersion == gameMinor));
        }

        public List<GameBuildTracking> GetAllGameTracking()
        {
            return Query(s => s.ModelGameTracking.ToList());
        }

        public List<GameBuildTracking> GetAllGameTrackingForPlatform(String platform)
        {
            return Query(s => s.ModelGameTracking.Where(t => t.Platform == platform).ToList());
        }

        public List<GameBuildTracking> GetAllGameTrackingForMachine(String machine)
        {
            return Query(s => s.ModelGameTracking.Where(t => t.MachineName == machine).ToList());
        }

        public GameBuildTracking GetGameTrackingForMachineAndPlatform(String machine, String platform)
        {
            return Query(s => s.ModelGameTracking.FirstOrDefault(t => t.MachineName == machine && t.Platform == platform));
        }

        public List<GameBuildTracking> GetAllGameTrackingForAllMachines()
        {
            return Query(s => s.ModelGameTracking.GroupBy(t => t.MachineName).Select(g => g.OrderBy(t => t.Timestamp).Last()).ToList());
        }
        #endregion // IDeploymentVersionService Implementation

        #region Private Methods
        private void Store(Action<DeploymentStore> action)
        {
            this.ExecuteAction(() => DeploymentStore.Current.Use(action));
        }

        private T Query<T>(Func<DeploymentStore, T> query)
        {
            return this.ExecuteAction(() => DeploymentStore.Current.Use(query));
        }

        private static bool SameVersion(ToolsVersion a, ToolsVersion b)
        {
            return a.MajorVersion == b.MajorVersion && a.MinorVersion == b.MinorVersion;
        }

        private static bool SameVersion(GameBuildVersion a, GameBuildVersion b)
        {
            return a.MajorVersion == b.MajorVersion && a.MinorVersion == b.MinorVersion;
        }

        private static IEnumerable<ToolsVersion> ToolsOrder(IEnumerable<ToolsVersion> versions)
        {
            return DeploymentStore.InVersionOrder(versions, v => v.MajorVersion, v => v.MinorVersion);
        }
        #endregion // Private Methods
    }
}
