/*
 * Declares the write-side WCF contract that clients use to create, update and delete tools, game,
 * package, stability and automation build version records. It also covers adding, deleting,
 * reserving and freeing consoles, publishing platform SDK versions, recording sync events and
 * setting a studio's proxy changelist. Every operation returns void except ReserveConsoles, which
 * returns a list of the same ConsoleInfo type that FreeConsoles accepts. Any operation that sends
 * two values in the body uses a wrapped body style, because WCF cannot map more than one parameter
 * onto a bare message body.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Configuration;
using System.ServiceModel.Web;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Proxy;

namespace LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server
{
    /// <summary>
    /// The Namespace value becomes the XML namespace of the contract's messages, so a client built
    /// against this contract must use the same value.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.deployment.example/2015/services/Deployment")]
    public interface IDeploymentAdminService
    {
        /// <summary>
        /// WrappedRequest places both body parameters, toolVersion and machineName, inside one
        /// element named after the operation, and leaves the void response unwrapped.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "ToolsVersion", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void CreateToolsVersion(ToolsBuildVersion toolVersion, string machineName);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "UpdateToolsVersion", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void UpdateToolsVersion(ToolsBuildVersion toolVersion, string machineName);

        /// <summary>
        /// Delete is reached by PUT on its own path rather than by HTTP DELETE, so the create,
        /// update and delete operations for tools are told apart only by their UriTemplate; the
        /// game operations below follow the same scheme.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "DeleteToolsVersion", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void DeleteToolsVersion(ToolsBuildVersion toolsVersion, string machineName);
        
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "GameVersion", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void CreateGameVersion(GameBuildVersion gameVersion, string machineName);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "UpdateGameVersion", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void UpdateGameVersion(GameBuildVersion gameVersion, string machineName);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "DeleteGameVersion", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void DeleteGameVersion(GameBuildVersion gameVersion, string machineName);

        /// <summary>
        /// A single parameter with the default bare body style means the request body is the
        /// serialized object itself, with no wrapper element.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "BuildTracking")]
        void CreateBuildTracking(GameBuildTracking gameVersion);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "AddConsole")]
        void AddConsole(ConsoleInfo consoleInfo);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "DeleteConsole")]
        void DeleteConsole(ConsoleInfo consoleInfo);

        /// <summary>
        /// The returned list has the same element type that FreeConsoles takes, so a caller can
        /// pass it back unchanged.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "ReserveConsoles")]
        List<ConsoleInfo> ReserveConsoles(ReserveConsolesRequest request);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "FreeConsoles")]
        void FreeConsoles(List<ConsoleInfo> consoles);

        /// <summary>
        /// The Update…SDKVersion operations share their paths with the Create…SDKVersion operations
        /// further down, and WCF chooses between them by verb: PUT here and POST there.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "OrbisSDKVersions")]
        void UpdateOrbisSDKVersion(PlatformSDKVersion version);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "StadiaSDKVersions")]
        void UpdateStadiaSDKVersion(PlatformSDKVersion version);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "DurangoSDKVersions")]
        void UpdateDurangoSDKVersion(PlatformSDKVersion version);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "OrbisSDKVersions")]
        void CreateOrbisSDKVersion(PlatformSDKVersion version);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "StadiaSDKVersions")]
        void CreateStadiaSDKVersion(PlatformSDKVersion version);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DurangoSDKVersions")]
        void CreateDurangoSDKVersion(PlatformSDKVersion version);
        
        /// <summary>
        /// DeployedBuildVersion is a single path that serves three operations, selected by POST,
        /// PUT or DELETE.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeployedBuildVersion")]
        void CreatePackageVersion(PackageBuildVersion version);
        
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "DeployedBuildVersion")]
        void UpdatePackageVersion(PackageBuildVersion version);
        
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "DeployedBuildVersion")]
        void DeletePackageVersion(PackageBuildVersion version);

        /// <summary>
        /// With no Method or UriTemplate, WebInvoke defaults to POST and uses the operation name as
        /// the path, so this operation is reached by a POST to …/CreateStabilityVersion. Wrapped
        /// style wraps both the request and the response.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void CreateStabilityVersion(StabilityBuildVersion version, string machineName);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void DeleteStabilityVersion(StabilityBuildVersion version, string machineName);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateStabilityVersion(StabilityBuildVersion version, string machineName);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void CreateAutomationVersion(AutomationBuildVersion version, string machineName);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void DeleteAutomationVersion(AutomationBuildVersion version, string machineName);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateAutomationVersion(AutomationBuildVersion version, string machineName);

        /// <summary>
        /// TrackSync takes only one parameter but is still Wrapped, so its body must be enclosed in
        /// the operation-named element, unlike the bare single-parameter operations above.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void TrackSync(SyncEvent syncEvent);
        
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void TrackDetailedSync(DetailedSyncEvent syncEvent);

        /// <summary>
        /// The template has no variables, so studio and changelist both travel in the wrapped body.
        /// Because changelist is a uint, a negative or fractional value cannot be deserialized.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "UpdateStudioProxyChangelist", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void UpdateStudioProxyChangelist(string studio, uint changelist);
    }
}
