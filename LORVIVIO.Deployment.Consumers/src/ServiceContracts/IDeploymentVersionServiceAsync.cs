using System;
using System.Collections.Generic;
using LORVIVIO.Model.Deployment.Game;
using LORVIVIO.Model.Deployment.Tools;
using System.ServiceModel;
using System.Threading.Tasks;
using LORVIVIO.Deployment.Common.ServiceContract;

namespace LORVIVIO.Deployment.Consumers.ServiceContracts
{
    /// <summary>
    /// Service used for managing deployment version/details.
    /// </summary>
    [ServiceContract]
    public interface IDeploymentVersionServiceAsync : IDeploymentVersionService
    {
        #region Writing / Updating

        /// <summary>
        /// Service contract method to create a new tools version
        /// </summary>
        /// <param name="toolVersion">ToolsVersion to create</param>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/CreateToolsVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/CreateToolsVersionResponse")]
        Task CreateToolsVersionAsync(ToolsVersion toolVersion);


        /// <summary>
        /// Service contract method to create a new game on the deployment system
        /// </summary>
        /// <param name="gameVersion">GameVersion to create</param>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/CreateGameVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/CreateGameVersionResponse")]
        Task CreateGameVersionAsync(GameBuildVersion gameVersion);

        /// <summary>
        /// Service contract method to update a game version on the deployment system
        /// </summary>
        /// <param name="gameVersion">GameVersion to update</param>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/UpdateGameVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/UpdateGameVersionResponse")]
        Task UpdateGameVersionAsync(GameBuildVersion gameVersion);

        /// <summary>
        /// Service contract method to delete a game version on the deployment system
        /// </summary>
        /// <param name="gameVersion">GameVersion to delete</param>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/DeleteGameVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/DeleteGameVersionResponse")]
        Task DeleteGameVersionAsync(GameBuildVersion gameVersion);

        /// <summary>
        /// Service contract method to update/create a version of the game on a machine for a particular platform
        /// </summary>
        /// <param name="gameVersion">GameTracking Object</param>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/CreateBuildTracking", ReplyAction = "http://tempuri.org/IDeploymentVersionService/CreateBuildTrackingResponse")]
        Task CreateBuildTrackingAsync(GameBuildTracking gameVersion);

        /// <summary>
        /// Service contract method to update a tools version on the deployment system
        /// </summary>
        /// <param name="toolVersion">ToolsVersion to update</param>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/UpdateToolsVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/UpdateToolsVersionResponse")]
        Task UpdateToolsVersionAsync(ToolsVersion toolVersion);

        #endregion //Writing / Updating

        #region Tools Versions

        /// <summary>
        /// Service contract method to get a list of all the tools versions within the deployment system
        /// </summary>
        /// <returns>List of all the tools versions</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetAllToolsVersions", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetAllToolsVersionsResponse")]
        Task<List<ToolsVersion>> GetAllToolsVersionsAsync();

        /// <summary>
        /// Service contract method to get a list of all the tools versions within the deployment system for
        /// a game version
        /// </summary>
        /// <param name="major">MajorVersion to filter on</param>
        /// <param name="minor">MinorVersion to filter on</param>
        /// <returns>List of all the tool versions for game version</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetAllToolsVersionsForGameVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetAllToolsVersionsForGameVersionResponse")]
        Task<List<ToolsVersion>> GetAllToolsVersionsForGameVersionAsync(string major, string minor);

        /// <summary>
        /// Service contract method to get a list of all the tools versions within the deployment system for
        /// a major version
        /// </summary>
        /// <param name="major">MajorVersion to filter on</param>
        /// <returns>List of all the tool versions for major version</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetAllToolsVersionsForMajorGameVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetAllToolsVersionsForMajorGameVersionResponse")]
        Task<List<ToolsVersion>> GetAllToolsVersionsForMajorGameVersionAsync(string major);

        /// <summary>
        /// Service contract method to get a specific tools version
        /// </summary>
        /// <param name="major">MajorVersion</param>
        /// <param name="minor">MinorVersion</param>
        /// <returns>ToolsVersion</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetToolVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetToolVersionResponse")]
        Task<ToolsVersion> GetToolVersionAsync(string major, string minor);

        #endregion // Tools Versions

        #region Game Version

        /// <summary>
        /// Service contract method to get a list of all the game versions within the deployment system
        /// </summary>
        /// <returns>List of all the game versions</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetAllGameVersions", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetAllGameVersionsResponse")]
        Task<List<GameBuildVersion>> GetAllGameVersionsAsync();

        /// <summary>
        /// Service contract method to get a specific game version
        /// </summary>
        /// <param name="major">MajorVersion</param>
        /// <param name="minor">MinorVersion</param>
        /// <returns>GameVersion</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetGameVersion", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetGameVersionResponse")]
        Task<GameBuildVersion> GetGameVersionAsync(string major, string minor);
        #endregion // Game Version

        #region Game Version Tracking 

        /// <summary>
        /// Service contract method to get all tracking of all game versions on a machine for a particular platform
        /// </summary>
        /// <returns>List of all the machine/game tracking</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetAllGameTracking", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetAllGameTrackingResponse")]
        Task<List<GameBuildTracking>> GetAllGameTrackingAsync();

        /// <summary>
        /// Service contract method to get all tracking of all game versions for a particular platform
        /// </summary>
        /// <param name="platform">Platform name.</param>
        /// <returns>List of all the machine/game tracking for a platform</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetAllGameTrackingForPlatform", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetAllGameTrackingForPlatformResponse")]
        Task<List<GameBuildTracking>> GetAllGameTrackingForPlatformAsync(string platform);

        /// <summary>
        /// Service contract method to get all tracking of all game versions for a particular machine
        /// </summary>
        /// <param name="machine">Machine name.</param>
        /// <returns>List of all the machine/game tracking for a machine</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetAllGameTrackingForMachine", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetAllGameTrackingForMachineResponse")]
        Task<List<GameBuildTracking>> GetAllGameTrackingForMachineAsync(string machine);

        /// <summary>
        /// Service contract method to get a machines game version
        /// </summary>
        /// <param name="machine">Machine name</param>
        /// <param name="platform">Platform</param>
        /// <returns>GameBuildTracking</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetGameTrackingForMachineAndPlatform", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetGameTrackingForMachineAndPlatformResponse")]
        Task<GameBuildTracking> GetGameTrackingForMachineAndPlatformAsync(string machine, string platform);

        /// <summary>
        /// Service contract method to get the game versions of all machines
        /// </summary>
        /// <returns>List of GameBuildTracking</returns>
        [OperationContract(Action = "http://tempuri.org/IDeploymentVersionService/GetAllGameTrackingForAllMachines", ReplyAction = "http://tempuri.org/IDeploymentVersionService/GetAllGameTrackingForAllMachinesResponse")]
        Task<List<GameBuildTracking>> GetAllGameTrackingForAllMachinesAsync();

        #endregion // Game Version Tracking 
    }
}
