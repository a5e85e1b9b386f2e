#region Imports
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server;
#endregion // Imports

namespace LORVIVIO.Services.Deployment.Contracts.ServiceContracts
{
    /// <summary>
    /// Service contract for client queries that return cached version data. Each operation is keyed
    /// by branch or studio, and the list queries take an integer count, unlike the minimal query
    /// contract, which passes count as a string. Because these contracts share a namespace with the
    /// admin and minimal contracts, the operation names must stay unique across them for WSDL
    /// generation.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.deployment.example/2015/services/Deployment")]
    public interface IDeploymentCachedQueryService : Server.IDeploymentCachedQueryService
    {
        /// <summary>
        /// Gets a list of the cached game build versions for a specific branch.
        /// </summary>
        [OperationContract]
        Task<List<GameBuildVersion>> GetCachedGameVersionsAsync(String branch, int count);

        /// <summary>
        /// Gets a list of the cached tools build versions for a specific branch.
        /// </summary>
        [OperationContract]
        Task<List<ToolsBuildVersion>> GetCachedToolsVersionsAsync(String branch, int count);

        /// <summary>
        /// Gets a list of the latest available package build versions for a specific studio.
        /// </summary>
        [OperationContract]
        Task<List<PackageBuildVersion>> GetCachedLatestAvailablePackageVersionsAsync(String studio, int count);

        /// <summary>
        /// Gets the most recent stability build version for a specific branch.
        /// </summary>
        /// <param name="type">
        /// Type of build the comparison should run against. If type is set to ANY then using
        /// the default ordering system.
        /// </param>
        [OperationContract]
        Task<StabilityBuildVersion> GetCachedNewestStabilityBuildVersionAsync(String branch, StabilityBuildType type);

        /// <summary>
        /// Gets the cached perforce proxy changelist for a specific studio.
        /// </summary>
        [OperationContract]
        Task<PerforceProxyChangelist> GetCachedStudioProxyChangelistAsync(String studio);
    } // IDeploymentCachedQueryService
}
