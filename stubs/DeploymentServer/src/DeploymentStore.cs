// Stand-in for the deployment server's database: the tools and game versions, build tracking and consoles it is
// given, kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using ModelGame = LORVIVIO.Model.Deployment.Game;
using ModelTools = LORVIVIO.Model.Deployment.Tools;

namespace DeploymentServer
{
    /// <summary>
    /// What the stand-in server stores. One store serves every service instance; all access is
    /// under one lock.
    /// </summary>
    public sealed class DeploymentStore
    {
        #region Fields
        /// <summary>
        /// The store of this process.
        /// </summary>
        public static readonly DeploymentStore Current = new DeploymentStore();

        private readonly object _sync = new object();
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Tools versions (deployment admin and query services).
        /// </summary>
        public List<ToolsBuildVersion> ToolsVersions { get; } = new List<ToolsBuildVersion>();

        /// <summary>
        /// Game versions (deployment admin and query services).
        /// </summary>
        public List<GameBuildVersion> GameVersions { get; } = new List<GameBuildVersion>();

        /// <summary>
        /// Game build tracking (deployment admin and query services).
        /// </summary>
        public List<GameBuildTracking> GameTracking { get; } = new List<GameBuildTracking>();

        /// <summary>
        /// Smoketest consoles.
        /// </summary>
        public List<ConsoleInfo> Consoles { get; } = new List<ConsoleInfo>();

        /// <summary>
        /// Tools versions (deployment version service).
        /// </summary>
        public List<ModelTools.ToolsVersion> ModelToolsVersions { get; } = new List<ModelTools.ToolsVersion>();

        /// <summary>
        /// Game versions (deployment version service).
        /// </summary>
        public List<ModelGame.GameBuildVersion> ModelGameVersions { get; } = new List<ModelGame.GameBuildVersion>();

        /// <summary>
        /// Game build tracking (deployment version service).
        /// </summary>
        public List<ModelGame.GameBuildTracking> ModelGameTracking { get; } = new List<ModelGame.GameBuildTracking>();
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Runs a read or change of the store under its lock.
        /// </summary>
        public T Use<T>(Func<DeploymentStore, T> action)
        {
            lock (this._sync)
            {
                return action(this);
            }
        }

        /// <summary>
        /// Runs a change of the store under its lock.
        /// </summary>
        public void Use(Action<DeploymentStore> action)
        {
            lock (this._sync)
            {
                action(this);
            }
        }

        /// <summary>
        /// Parses a version number or count passed as text; a malformed one is the caller's fault.
        /// </summary>
        public static int ParseNumber(String value, String name)
        {
            int number;
            if (!Int32.TryParse(value, out number))
                throw new ArgumentException(String.Format("'{0}' is not a number.", value), name);
            return number;
        }

        /// <summary>
        /// Orders items by major then minor version.
        /// </summary>
        public static IEnumerable<T> InVersionOrder<T>(IEnumerable<T> items, Func<T, int> major, Func<T, int> minor)
        {
            return items.OrderBy(major).ThenBy(minor);
        }
        #endregion // Methods
    }
}
