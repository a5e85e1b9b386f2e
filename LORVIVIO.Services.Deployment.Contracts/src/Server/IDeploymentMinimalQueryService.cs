/*
 * Declares a read-only WCF contract for the minimal tools and game version views, with every
 * operation reached by HTTP GET and its arguments taken from URL path segments. The tools and game
 * sets follow the same route pattern: one argument-free listing, a listing for a branch, a listing
 * for a branch limited by count, a lookup by major and minor number, and a latest-deployed lookup.
 * The game set adds a first-undeployed lookup, three label queries and a label-package query, all
 * keyed only by branch. WCF binds path-segment variables only to string parameters, so numeric
 * inputs such as count, major and minor arrive as text.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;

namespace LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server
{
    [ServiceContract(Namespace = "http://schemas.deployment.example/2015/services/Deployment")]
    public interface IDeploymentMinimalQueryService
    {
        /// <summary>
        /// The trailing slash is part of the template, and the operation takes no arguments.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetAllMinimalToolsVersionBranches/")]
        List<MinimalToolsBuildVersion> GetAllMinimalToolsVersionBranches();

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllMinimalToolsVersions/{branch}")]
        List<MinimalToolsBuildVersion> GetAllMinimalToolsVersions(string branch);

        /// <summary>
        /// count binds as a string, so /GetMinimalToolsVersions/main/10 gives branch "main" and
        /// count "10". The contract itself does no numeric conversion.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetMinimalToolsVersions/{branch}/{count}")]
        List<MinimalToolsBuildVersion> GetMinimalToolsVersions(string branch, string count);

        /// <summary>
        /// Segments run major, minor, branch, which is the reverse of GetMinimalGameVersion, so
        /// /GetMinimalToolVersion/2/7/main binds major "2", minor "7" and branch "main".
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetMinimalToolVersion/{major}/{minor}/{branch}")]
        MinimalToolsBuildVersion GetMinimalToolVersion(string major, string minor, string branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestDeployedMinimalToolsVersion/{branch}")]
        MinimalToolsBuildVersion GetLatestDeployedMinimalToolsVersion(string branch);
        #region Minimal queires - MinimalGameBuildVersion

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllMinimalGameVersionBranches/")]
        List<MinimalGameBuildVersion> GetAllMinimalGameVersionBranches();

        [OperationContract]
        [WebGet(UriTemplate = "/GetAllMinimalGameVersions/{branch}")]
        List<MinimalGameBuildVersion> GetAllMinimalGameVersions(string branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetMinimalGameVersions/{branch}/{count}")]
        List<MinimalGameBuildVersion> GetMinimalGameVersions(string branch, string count);

        /// <summary>
        /// branch comes first here, so /GetMinimalGameVersion/main/2/7 binds the same three values
        /// as the tools example above.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetMinimalGameVersion/{branch}/{major}/{minor}")]
        MinimalGameBuildVersion GetMinimalGameVersion(string branch, string major, string minor);

        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestDeployedMinimalGameVersion/{branch}")]
        MinimalGameBuildVersion GetLatestDeployedMinimalGameVersion(string branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetFirstUndeployedMinimalGameVersion/{branch}")]
        MinimalGameBuildVersion GetFirstUndeployedMinimalGameVersion(string branch);

        /// <summary>
        /// These label operations carry OperationContract alongside the WebGet attribute, so WCF
        /// exposes them as service operations.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetLatestDeployedMinimalGameLabel/{branch}")]
        MinimalLabel GetLatestDeployedMinimalGameLabel(string branch);

        /// <summary>
        /// Like the latest deployed label, this returns a MinimalLabel selected by branch alone.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetPreviousDeployedMinimalGameLabel/{branch}")]
        MinimalLabel GetPreviousDeployedMinimalGameLabel(string branch);

        [OperationContract]
        [WebGet(UriTemplate = "/GetPrebuiltMinimalGameLabel/{branch}")]
        MinimalLabel GetPrebuiltMinimalGameLabel(string branch);

        /// <summary>
        /// Uses the same branch-only route shape as the label queries but returns a
        /// MinimalGameLabelPackage instead of a MinimalLabel.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetMinimalGameLabelPackage/{branch}")]
        MinimalGameLabelPackage GetMinimalGameLabelPackage(string branch);

        #endregion // Minimal queries - MinimalGameBuildVersion
    }
}
