using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Model.Deployment.Game;
using LORVIVIO.Model.Deployment.Tools;

namespace LORVIVIO.Deployment.Common.ServiceContract
{
    /// <summary>
    /// Service used for managing deployment version/details (the synchronous contract the
    /// deployment version service implements).
    /// </summary>
    [ServiceContract]
    public interface IDeploymentVersionService
    {
        #region Writing / Updating
        /// <summary>
        /// Create a new tools version.
        /// </summary>
        [OperationContract]
        void CreateToolsVersion(ToolsVersion toolVersion);

        /// <summary>
        /// Update a tools version.
        /// </summary>
        [OperationContract]
        void UpdateToolsVersion(ToolsVersion toolVersion);

        /// <summary>
        /// Create a new game version.
        /// </summary>
        [OperationContract]
        void CreateGameVersion(GameBuildVersion gameVersion);

        /// <summary>
        /// Update a game version.
        /// </summary>
        [OperationContract]
        void UpdateGameVersion(GameBuildVersion gameVersion);

        /// <summary>
        /// Delete a game version.
        /// </summary>
        [OperationContract]
        void DeleteGameVersion(GameBuildVersion gameVersion);

        /// <summary>
        /// Create or update the version of the game on a machine for a platform.
        /// </summary>
        [OperationContract]
        void CreateBuildTracking(GameBuildTracking gameVersion);
        #endregion // Writing / Updating

        #region Tools Versions
        /// <summary>
        /// All tools versions.
        /// </summary>
        [OperationContract]
        List<ToolsVersion> GetAllToolsVersions();

        /// <summary>
        /// All tools versions for a game version.
        /// </summary>
        [OperationContract]
        List<ToolsVersion> GetAllToolsVersionsForGameVersion(String major, String minor);

        /// <summary>
        /// All tools versions for a major game version.
        /// </summary>
        [OperationContract]
        List<ToolsVersion> GetAllToolsVersionsForMajorGameVersion(String major);

        /// <summary>
        /// A tools version.
        /// </summary>
        [OperationContract]
        ToolsVersion GetToolVersion(String major, String minor);
        #endregion // Tools Versions

        #region Game Versions
        /// <summary>
        /// All game versions.
        /// </summary>
        [OperationContract]
        List<GameBuildVersion> GetAllGameVersions();

        /// <summary>
        /// A game version.
        /// </summary>
        [OperationContract]
        GameBuildVersion GetGameVersion(String major, String minor);
        #endregion // Game Versions

        #region Game Version Tracking
        /// <summary>
        /// All machine/game tracking.
        /// </summary>
        [OperationContract]
        List<GameBuildTracking> GetAllGameTracking();

        /// <summary>
        /// All machine/game tracking for a platform.
        /// </summary>
        [OperationContract]
        List<GameBuildTracking> GetAllGameTrackingForPlatform(String platform);

        /// <summary>
        /// All machine/game tracking for a machine.
        /// </summary>
        [OperationContract]
        List<GameBuildTracking> GetAllGameTrackingForMachine(String machine);

        /// <summary>
        /// The game tracking of a machine for a platform.
        /// </summary>
        [OperationContract]
        GameBuildTracking GetGameTrackingForMachineAndPlatform(String machine, String platform);

        /// <summary>
        /// The latest machine/game tracking of every machine.
        /// </summary>
        [OperationContract]
        List<GameBuildTracking> GetAllGameTrackingForAllMachines();
        #endregion // Game Version Tracking
    }
}
