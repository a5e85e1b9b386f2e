/*
 * Declares a read-side WCF contract that returns lists of game, tools and package build versions
 * limited by a count, a single stability build version for a branch and build type, and a studio's
 * proxy changelist. Branch or studio strings select the data. No operation carries a WebGet or
 * WebInvoke attribute, so none has a URI template of its own.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;

namespace LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server
{
    [ServiceContract(Namespace = "http://schemas.deployment.example/2015/services/Deployment")]
    public interface IDeploymentCachedQueryService
    {
        /// <summary>
        /// count is typed int here because no URI template binds it as text.
        /// </summary>
        [OperationContract]
        List<GameBuildVersion> GetCachedGameVersions(string branch, int count);

        [OperationContract]
        List<ToolsBuildVersion> GetCachedToolsVersions(string branch, int count);

        [OperationContract]
        List<PackageBuildVersion> GetCachedLatestAvailablePackageVersions(string studio, int count);

        [OperationContract]
        StabilityBuildVersion GetCachedNewestStabilityBuildVersion(string branch, StabilityBuildType type);
        
        [OperationContract]
        PerforceProxyChangelist GetCachedStudioProxyChangelist(string studio);
    }
}
