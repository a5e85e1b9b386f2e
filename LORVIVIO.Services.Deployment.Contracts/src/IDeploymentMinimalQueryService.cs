#region Imports
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server;
#endregion // Imports

namespace LORVIVIO.Services.Deployment.Contracts.ServiceContracts
{
    /// <summary>
    /// Service contract defining the service methods for the clients to use when
    /// querying the server for informations.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.deployment.example/2015/services/Deployment")]
    public interface IDeploymentMinimalQueryService : Server.IDeploymentMinimalQueryService
    {
        #region Tools Methods

        /// <summary>
        /// Gets a list of the minimal versions for all the branches.
        /// </summary>
        [OperationContract]
        Task<List<MinimalToolsBuildVersion>> GetAllMinimalToolsVersionBranchesAsync();

        /// <summary>
        /// Gets a list of all the minimal build versions for a specific branch.
        /// </summary>
        [OperationContract]
        Task<List<MinimalToolsBuildVersion>> GetAllMinimalToolsVersionsAsync(String branch);

        /// <summary>
        /// Gets a list of the minimal build versions for a specific branch.
        /// </summary>
        [OperationContract]
        Task<List<MinimalToolsBuildVersion>> GetMinimalToolsVersionsAsync(String branch, String count);

        /// <summary>
        /// Gets a minimal build version for a specific branch.
        /// </summary>
        [OperationContract]
        Task<MinimalToolsBuildVersion> GetMinimalToolVersionAsync(String major, String minor, String branch);

        /// <summary>
        /// Gets the latest minimal build version for a specific branch. This
        /// is a specific tools version query method that filters out any
        /// latest versions that aren't marked as deployed.
        /// </summary>
        [OperationContract]
        Task<MinimalToolsBuildVersion> GetLatestDeployedMinimalToolsVersionAsync(String branch);
        #endregion // Tools Methods

        #region Game Methods

        /// <summary>
        /// Gets a list of the minimal game versions for all the branches.
        /// </summary>
        [OperationContract]
        Task<List<MinimalGameBuildVersion>> GetAllMinimalGameVersionBranchesAsync();

        /// <summary>
        /// Gets a list of all the build versions for a specific branch.
        /// </summary>
        [OperationContract]
        Task<List<MinimalGameBuildVersion>> GetAllMinimalGameVersionsAsync(String branch);

        /// <summary>
        /// Gets a list of the build versions for a specific branch.
        /// </summary>
        [OperationContract]
        Task<List<MinimalGameBuildVersion>> GetMinimalGameVersionsAsync(String branch, String count);

        /// <summary>
        /// Gets a build version for a specific branch.
        /// </summary>
        [OperationContract]
        Task<MinimalGameBuildVersion> GetMinimalGameVersionAsync(String major, String minor, String branch);

        /// <summary>
        /// Gets the first undeployed build version for a specific branch. This
        /// is a special query that retrieves the first latest version that hasn't been
        /// deployed.
        /// </summary>
        [OperationContract]
        Task<MinimalGameBuildVersion> GetFirstUndeployedMinimalGameVersionAsync(String branch);

        /// <summary>
        /// Gets the latest build version for a specific branch. This
        /// is a specific game version query method that filters out any
        /// latest versions that aren't marked as deployed.
        /// </summary>
        [OperationContract]
        Task<MinimalGameBuildVersion> GetLatestDeployedMinimalGameVersionAsync(String branch);

        /// <summary>
        /// Gets the latest minimal game label object from specified branch.
        /// </summary>
        [OperationContract]
        Task<MinimalLabel> GetLatestDeployedMinimalGameLabelAsync(String branch);

        /// <summary>
        /// Gets the previous minimal game label object from specified branch.
        /// </summary>
        [OperationContract]
        Task<MinimalLabel> GetPreviousDeployedMinimalGameLabelAsync(String branch);

        /// <summary>
        /// Gets the latest minimal pre-built label object from specified branch.
        /// </summary>
        [OperationContract]
        Task<MinimalLabel> GetPrebuiltMinimalGameLabelAsync(String branch);

        /// <summary>
        /// Gets the package alongside it's minimal labels.
        /// </summary>
        [OperationContract]
        Task<MinimalGameLabelPackage> GetMinimalGameLabelPackageAsync(String branch);
        #endregion // Game Methods
    } // IDeploymentMinimalQueryService
}
