#region Imports
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking;
using LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server;
#endregion // Imports

namespace LORVIVIO.Services.Deployment.Contracts.ServiceContracts
{
    /// <summary>
    /// Service contract defining the service methods for administrators to use
    /// to modify and update tools and game versions.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.deployment.example/2015/services/Deployment")]
    public interface IDeploymentAdminService : Server.IDeploymentAdminService
    {
        #region Tools Methods

        /// <summary>
        /// Creates a new tools build version for tracking purposes.
        /// </summary>
        /// <param name="toolVersion">
        /// The tools build version to add to the system.
        /// </param>
        /// <param name="machineName">
        /// Name of the machine the service method is executed on (for logging
        /// purposes).
        /// </param>
        [OperationContract]
        Task CreateToolsVersionAsync(ToolsBuildVersion toolVersion, String machineName);

        /// <summary>
        /// Updates the data associated with a specified tools version and tags.
        /// </summary>
        /// <param name="toolVersion">
        /// The tools build version specifying which version and tags need to be updated.
        /// </param>
        /// <param name="machineName">
        /// Name of the machine the service method is executed on (for logging
        /// purposes).
        /// </param>
        [OperationContract]
        Task UpdateToolsVersionAsync(ToolsBuildVersion toolVersion, String machineName);

        /// <summary>
        /// Deletes the given tools version if it is found in the system.
        /// </summary>
        /// <param name="toolsVersion">
        /// The tools version to delete from the system.
        /// </param>
        /// <param name="machineName">
        /// Name of the machine the service method is executed on (for logging
        /// purposes).
        /// </param>
        [OperationContract]
        Task DeleteToolsVersionAsync(ToolsBuildVersion toolsVersion, String machineName);

        #endregion // Tools Methods

        #region Game Methods

        /// <summary>
        /// Creates a new game build version for tracking purposes.
        /// </summary>
        /// <param name="gameVersion">
        /// The game build version to add to the system.
        /// </param>
        /// <param name="machineName">
        /// Name of the machine the service method is executed on (for logging
        /// purposes).
        /// </param>
        [OperationContract]
        Task CreateGameVersionAsync(GameBuildVersion gameVersion, String machineName);

        /// <summary>
        /// Updates the data associated with a specified game version and tags.
        /// </summary>
        /// <param name="gameVersion">
        /// The game build version specifying which version and tags need to be updated.
        /// </param>
        /// <param name="machineName">
        /// Name of the machine the service method is executed on (for logging
        /// purposes).
        /// </param>
        [OperationContract]
        Task UpdateGameVersionAsync(GameBuildVersion gameVersion, String machineName);

        /// <summary>
        /// Deletes the given game version if it is found in the system.
        /// </summary>
        /// <param name="gameVersion">
        /// The game version deleted from the system.
        /// </param>
        /// <param name="machineName">
        /// Name of the machine the service method is executed on (for logging
        /// purposes).
        /// </param>
        [OperationContract]
        Task DeleteGameVersionAsync(GameBuildVersion gameVersion, String machineName);

        #endregion // Game Methods

        #region Build Tracking Methods

        /// <summary>
        /// Records a build tracking entry. Unlike the tools and game methods above, this takes no
        /// machine name, so nothing identifies the calling machine for logging. The parameter is
        /// named gameVersion but carries a GameBuildTracking object, not a GameBuildVersion.
        /// </summary>
        [OperationContract]
        Task CreateBuildTrackingAsync(GameBuildTracking gameVersion);

        #endregion // Build Tracking Methods

        #region Smoketest Console Methods

        /// <summary>
        /// Adds a new console to the system if it doesn't already exist.
        /// </summary>
        /// <param name="consoleInfo">
        /// The console to add to the system (note. the name).
        /// </param>
        [OperationContract]
        Task AddConsoleAsync(ConsoleInfo consoleInfo);

        /// <summary>
        /// Deletes a given console from the system if it exists.
        /// </summary>
        /// <param name="consoleInfo">
        /// The console to remove from the system (note. the name).
        /// </param>
        [OperationContract]
        Task DeleteConsoleAsync(ConsoleInfo consoleInfo);

        /// <summary>
        /// Reserves the consoles for use for a specific build.
        /// </summary>
        /// <param name="request">
        /// Defines the build and console that are required (note. console
        /// can be blank).
        /// </param>
        /// <returns>
        /// The consoles that were reserved for the user successfully.
        /// </returns>
        [OperationContract]
        Task<List<ConsoleInfo>> ReserveConsolesAsync(ReserveConsolesRequest request);

        /// <summary>
        /// Frees the consoles to be no longer reserved.
        /// </summary>
        [OperationContract]
        Task FreeConsolesAsync(List<ConsoleInfo> consoles);

        #endregion // Smoketest Console Methods
        
        #region SDK Version Methods

        /// <summary>
        /// Updates the recorded Orbis SDK version. Each platform has its own update and create
        /// operation instead of one operation with a platform argument, so adding a platform means
        /// adding a pair of operations to this contract.
        /// </summary>
        [OperationContract]
        Task UpdateOrbisSDKVersionAsync(PlatformSDKVersion version);

        /// <summary>
        /// Updates the recorded Stadia SDK version. It takes the same PlatformSDKVersion type as
        /// the other platforms, and the operation name alone decides which platform's record is
        /// written.
        /// </summary>
        [OperationContract]
        Task UpdateStadiaSDKVersionAsync(PlatformSDKVersion version);

        /// <summary>
        /// Updates the recorded Durango SDK version. Like the other SDK operations, it takes no
        /// machine name for logging.
        /// </summary>
        [OperationContract]
        Task UpdateDurangoSDKVersionAsync(PlatformSDKVersion version);

        /// <summary>
        /// Creates the Orbis SDK version record. The update counterpart is declared above, but this
        /// contract does not define the order in which a caller must use them.
        /// </summary>
        [OperationContract]
        Task CreateOrbisSDKVersionAsync(PlatformSDKVersion version);

        /// <summary>
        /// Creates the Stadia SDK version record, using the same PlatformSDKVersion type as the
        /// other create operations.
        /// </summary>
        [OperationContract]
        Task CreateStadiaSDKVersionAsync(PlatformSDKVersion version);

        /// <summary>
        /// Creates the Durango SDK version record. No delete operation is declared for any platform
        /// SDK version.
        /// </summary>
        [OperationContract]
        Task CreateDurangoSDKVersionAsync(PlatformSDKVersion version);
        #endregion // SDK Version Methods

        #region Package Version Methods

        /// <summary>
        /// Creates a new package build version for tracking purposes.
        /// </summary>
        /// <param name="version">
        /// The package build version to add to the system.
        /// </param>
        [OperationContract]
        Task CreatePackageVersionAsync(PackageBuildVersion version);

        /// <summary>
        /// Updates the data associated with a specified package version.
        /// </summary>
        /// <param name="version">
        /// The package build version specifying which version needs to be updated.
        /// </param>
        [OperationContract]
        Task UpdatePackageVersionAsync(PackageBuildVersion version);

        /// <summary>
        /// Deletes the given package version if it is found in the system.
        /// </summary>
        /// <param name="version">
        /// The package version to delete from the system.
        /// </param>
        [OperationContract]
        Task DeletePackageVersionAsync(PackageBuildVersion version);

        #endregion // Package Version Methods

        #region Stability Methods

        /// <summary>
        /// Creates a stability build version record. Like the tools and game methods, it passes the
        /// calling machine's name alongside the version.
        /// </summary>
        [OperationContract]
        Task CreateStabilityVersionAsync(StabilityBuildVersion version, String machineName);

        /// <summary>
        /// Deletes the given stability build version. The version object identifies which record is
        /// removed.
        /// </summary>
        [OperationContract]
        Task DeleteStabilityVersionAsync(StabilityBuildVersion version, String machineName);

        /// <summary>
        /// Updates the given stability build version. The parameter order matches the create and
        /// delete operations, with the version first and then the machine name.
        /// </summary>
        [OperationContract]
        Task UpdateStabilityVersionAsync(StabilityBuildVersion version, String machineName);

        #endregion // Stability Methods

        #region Automation Methods

        /// <summary>
        /// Creates an automation build version record, passing the calling machine's name with the
        /// version.
        /// </summary>
        [OperationContract]
        Task CreateAutomationVersionAsync(AutomationBuildVersion version, String machineName);

        /// <summary>
        /// Deletes the given automation build version. The version object identifies which record
        /// is removed.
        /// </summary>
        [OperationContract]
        Task DeleteAutomationVersionAsync(AutomationBuildVersion version, String machineName);

        /// <summary>
        /// Updates the given automation build version, using the same parameter shape as its create
        /// and delete operations.
        /// </summary>
        [OperationContract]
        Task UpdateAutomationVersionAsync(AutomationBuildVersion version, String machineName);

        #endregion // Automation Methods

        #region Performance Tracking Methods

        /// <summary>
        /// Tracking method used to track whether a sync took place properly.
        /// </summary>
        [OperationContract]
        Task TrackSyncAsync(SyncEvent syncEvent);

        /// <summary>
        /// Tracking method used to track how fast in detailed a sync operation took.
        /// </summary>
        [OperationContract]
        Task TrackDetailedSyncAsync(DetailedSyncEvent syncEvent);

        #endregion // Performance Tracking Methods

        #region Proxy Methods

        /// <summary>
        /// Updates the perforce studio proxy changelist
        /// </summary>
        [OperationContract]
        Task UpdateStudioProxyChangelistAsync(String studio, uint changelist);

        #endregion // Proxy Methods
    } // IDeploymentAdminService
}
