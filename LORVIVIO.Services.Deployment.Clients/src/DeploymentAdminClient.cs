/*
 * Exposes the deployment admin service operations as a client object, where each public method
 * wraps one remote call by handing a lambda to a helper inherited from ConfigClientBase, and that
 * helper supplies the channel the lambda invokes. Synchronous methods go through
 * ExecuteClientAction and Task-returning ones through ExecuteAsyncClientAction. How channels are
 * obtained and used is therefore decided by the base class, together with the server, URI scheme
 * and log passed to the constructor. Arguments reach the channel unchanged, and only the console
 * reservation calls bring a result back. The class holds no state of its own and imposes no order
 * on its calls.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest;
using LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server;

#endregion

namespace LORVIVIO.Services.Deployment.Clients
{
	/// <summary>
	/// The fully qualified contract interface is the base class's type argument, so channels handed
	/// to the lambdas expose that contract's methods. The unqualified IDeploymentAdminService
	/// resolves through the using directives to a second, distinct interface; the language rejects
	/// naming one interface twice in a base list. Each public synchronous method below implicitly
	/// implements both interfaces at once, so any signature change must still match both of them.
	/// </summary>
	public class DeploymentAdminClient :
		ConfigClientBase<LORVIVIO.Services.Deployment.Contracts.ServiceContracts.IDeploymentAdminService>,
		LORVIVIO.Services.Deployment.Contracts.ServiceContracts.IDeploymentAdminService,
		IDeploymentAdminService
	{
		/// <summary>
		/// All three arguments go straight to ConfigClientBase and nothing is checked or stored
		/// here. Any effect of a null server, scheme or log depends entirely on the base
		/// constructor.
		/// </summary>
		public DeploymentAdminClient(IServer server, String uriScheme, ILog log)
			: base(server, uriScheme, log)
		{
		}
	
		#region Implementation of IDeploymentAdminService
		/// <summary>
		/// The tools version and machine name are captured by the lambda and passed to the
		/// channel's method of the same name. The Update and Delete variants below follow the
		/// identical pattern, differing only in which channel method they call.
		/// </summary>
		public void CreateToolsVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools.ToolsBuildVersion toolVersion, String machineName)
		{
			ExecuteClientAction((channel) => channel.CreateToolsVersion(toolVersion, machineName));
		}

		public void UpdateToolsVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools.ToolsBuildVersion toolVersion, String machineName)
		{
			ExecuteClientAction((channel) => channel.UpdateToolsVersion(toolVersion, machineName));
		}

		public void DeleteToolsVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools.ToolsBuildVersion toolVersion, String machineName)
		{
			ExecuteClientAction((channel) => channel.DeleteToolsVersion(toolVersion, machineName));
		}

		/// <summary>
		/// Adding and deleting a console each forward the single ConsoleInfo unchanged, so whatever
		/// identifies the console to the service is carried inside that object.
		/// </summary>
		public void AddConsole(ConsoleInfo consoleInfo)
		{
			ExecuteClientAction((channel) => channel.AddConsole(consoleInfo));
		}

		public void DeleteConsole(ConsoleInfo consoleInfo)
		{
			ExecuteClientAction((channel) => channel.DeleteConsole(consoleInfo));
		}

		/// <summary>
		/// This uses the generic form of ExecuteClientAction, returning whatever it yields for the
		/// lambda, which is the list produced by the channel's ReserveConsoles. Callers should
		/// expect that list and not a locally built copy, since this method adds nothing of its
		/// own.
		/// </summary>
		public List<ConsoleInfo> ReserveConsoles(ReserveConsolesRequest request)
		{
			return ExecuteClientAction(channel => channel.ReserveConsoles(request));
		}

		/// <summary>
		/// The same list object returned by ReserveConsoles can be passed back here. It is
		/// forwarded as is, so an empty list or a list of consoles that were never reserved reaches
		/// the service unchanged.
		/// </summary>
		public void FreeConsoles(List<ConsoleInfo> consoles)
		{
			ExecuteClientAction(channel => channel.FreeConsoles(consoles));
		}

		/// <summary>
		/// Game version create, update and delete each forward a GameBuildVersion and the machine
		/// name, mirroring the tools version methods.
		/// </summary>
		public void CreateGameVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.GameBuildVersion gameVersion, String machineName)
		{
			ExecuteClientAction((channel) => channel.CreateGameVersion(gameVersion, machineName));
		}

		public void UpdateGameVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.GameBuildVersion gameVersion, String machineName)
		{
			ExecuteClientAction((channel) => channel.UpdateGameVersion(gameVersion, machineName));
		}

		public void DeleteGameVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.GameBuildVersion gameVersion, String machineName)
		{
			ExecuteClientAction((channel) => channel.DeleteGameVersion(gameVersion, machineName));
		}

		/// <summary>
		/// The parameter is named gameVersion but its type is GameBuildTracking, and it is
		/// forwarded to the channel's CreateBuildTracking without a machine name.
		/// </summary>
		public void CreateBuildTracking(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.GameBuildTracking gameVersion)
		{
			ExecuteClientAction((channel) => channel.CreateBuildTracking(gameVersion));
		}

		/// <summary>
		/// The three platform-specific create methods (Durango, Orbis, Stadia) take the same
		/// PlatformSDKVersion type, and only the channel method called selects the platform.
		/// Passing a version to the wrong method therefore compiles and is sent as is. The Update
		/// methods below follow the same rule.
		/// </summary>
		public void CreateDurangoSDKVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			ExecuteClientAction((channel) => channel.CreateDurangoSDKVersion(version));
		}

		public void CreateOrbisSDKVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			ExecuteClientAction((channel) => channel.CreateOrbisSDKVersion(version));	
		}

		public void CreateStadiaSDKVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			ExecuteClientAction((channel) => channel.CreateStadiaSDKVersion(version));	
		}

		public void UpdateDurangoSDKVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			ExecuteClientAction((channel) => channel.UpdateDurangoSDKVersion(version));
		}

		public void UpdateOrbisSDKVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			ExecuteClientAction((channel) => channel.UpdateOrbisSDKVersion(version));		
		}

		public void UpdateStadiaSDKVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			ExecuteClientAction((channel) => channel.UpdateStadiaSDKVersion(version));		
		}

		/// <summary>
		/// Package version methods take only the PackageBuildVersion and, unlike the tools, game,
		/// stability and automation methods, no machine name.
		/// </summary>
		public void CreatePackageVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.PackageBuildVersion version)
		{
			ExecuteClientAction((channel) => channel.CreatePackageVersion(version));			
		}

		public void DeletePackageVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.PackageBuildVersion version)
		{
			ExecuteClientAction((channel) => channel.DeletePackageVersion(version));
		}

		public void UpdatePackageVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.PackageBuildVersion version)
		{
			ExecuteClientAction((channel) => channel.UpdatePackageVersion(version));
		}

		/// <summary>
		/// Stability versions are forwarded with the machine name, in the same create, delete and
		/// update trio as the tools and game methods.
		/// </summary>
		public void CreateStabilityVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability.StabilityBuildVersion version, String machineName)
		{
			ExecuteClientAction((channel) => channel.CreateStabilityVersion(version, machineName));
		}

		public void DeleteStabilityVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability.StabilityBuildVersion version, String machineName)
		{
			ExecuteClientAction((channel) => channel.DeleteStabilityVersion(version, machineName));
		}

		public void UpdateStabilityVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability.StabilityBuildVersion version, String machineName)
		{
			ExecuteClientAction((channel) => channel.UpdateStabilityVersion(version, machineName));		
		}

		/// <summary>
		/// Automation version create, delete and update each pass the AutomationBuildVersion and
		/// the machine name straight to the matching channel call.
		/// </summary>
		public void CreateAutomationVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation.AutomationBuildVersion version, String machineName)
		{
			ExecuteClientAction((channel) => channel.CreateAutomationVersion(version, machineName));			
		}

		public void DeleteAutomationVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation.AutomationBuildVersion version, String machineName)
		{
			ExecuteClientAction((channel) => channel.DeleteAutomationVersion(version, machineName));		
		}

		public void UpdateAutomationVersion(LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation.AutomationBuildVersion version, String machineName)
		{
			ExecuteClientAction((channel) => channel.UpdateAutomationVersion(version, machineName));		
		}

		/// <summary>
		/// TrackSync and TrackDetailedSync each forward one event object. They differ only in the
		/// event type and the channel method, and nothing is returned to the caller.
		/// </summary>
		public void TrackSync(LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking.SyncEvent syncEvent)
		{
			ExecuteClientAction((channel) => channel.TrackSync(syncEvent));
		}

		public void TrackDetailedSync(LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking.DetailedSyncEvent syncEvent)
		{
			ExecuteClientAction((channel) => channel.TrackDetailedSync(syncEvent));
		}

		/// <summary>
		/// The studio string and the unsigned changelist number go to the service as given. For
		/// example, a changelist of 0 or a null studio is not rejected here.
		/// </summary>
		public void UpdateStudioProxyChangelist(String studio, UInt32 changelist)
		{
			ExecuteClientAction((channel) => channel.UpdateStudioProxyChangelist(studio, changelist));
		}

		#endregion // IDeploymentAdminService Implementation

		#region Asynchronous methods

		/// <summary>
		/// Each async method awaits ExecuteAsyncClientAction on a lambda that returns the channel's
		/// own Task. A fault from the channel or the helper therefore surfaces when the caller
		/// awaits the returned Task, not at the time of the call. The remaining async methods
		/// repeat this shape for their matching synchronous operations.
		/// </summary>
		public async Task CreateToolsVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools.ToolsBuildVersion toolVersion, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreateToolsVersionAsync(toolVersion, machineName));
		}

		public async Task DeleteToolsVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools.ToolsBuildVersion toolVersion, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.DeleteToolsVersionAsync(toolVersion, machineName));
		}

		public async Task UpdateToolsVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools.ToolsBuildVersion toolVersion, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdateToolsVersionAsync(toolVersion, machineName));
		}

		public async Task AddConsoleAsync(ConsoleInfo consoleInfo)
		{
			await ExecuteAsyncClientAction((channel) => channel.AddConsoleAsync(consoleInfo));
		}

		public async Task DeleteConsoleAsync(ConsoleInfo consoleInfo)
		{
			await ExecuteAsyncClientAction((channel) => channel.DeleteConsoleAsync(consoleInfo));
		}

		/// <summary>
		/// Awaits the generic ExecuteAsyncClientAction and returns the list produced by the
		/// channel's ReserveConsolesAsync, the asynchronous counterpart of ReserveConsoles.
		/// </summary>
		public async Task<List<ConsoleInfo>> ReserveConsolesAsync(ReserveConsolesRequest request)
		{
			return await ExecuteAsyncClientAction(channel => channel.ReserveConsolesAsync(request));
		}

		/// <summary>
		/// Freeing consoles asynchronously forwards the same list type that ReserveConsolesAsync
		/// returns, again without filtering or checking its contents.
		/// </summary>
		public async Task FreeConsolesAsync(List<ConsoleInfo> consoles)
		{
			await ExecuteAsyncClientAction(channel => channel.FreeConsolesAsync(consoles));
		}

		public async Task CreateGameVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.GameBuildVersion gameVersion, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreateGameVersionAsync(gameVersion, machineName));
		}

		public async Task UpdateGameVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.GameBuildVersion gameVersion, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdateGameVersionAsync(gameVersion, machineName));
		}

		public async Task DeleteGameVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.GameBuildVersion gameVersion, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.DeleteGameVersionAsync(gameVersion, machineName));
		}

		/// <summary>
		/// As in the synchronous CreateBuildTracking, the GameBuildTracking argument is named
		/// gameVersion and is sent without a machine name.
		/// </summary>
		public async Task CreateBuildTrackingAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.GameBuildTracking gameVersion)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreateBuildTrackingAsync(gameVersion));
		}

		/// <summary>
		/// The asynchronous SDK methods, like their synchronous ones, share one PlatformSDKVersion
		/// type across Durango, Orbis and Stadia, so the platform is fixed by which method is
		/// called.
		/// </summary>
		public async Task CreateDurangoSDKVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreateDurangoSDKVersionAsync(version));
		}

		public async Task CreateOrbisSDKVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreateOrbisSDKVersionAsync(version));
		}

		public async Task CreateStadiaSDKVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreateStadiaSDKVersionAsync(version));
		}

		public async Task UpdateDurangoSDKVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdateDurangoSDKVersionAsync(version));
		}

		public async Task UpdateOrbisSDKVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdateOrbisSDKVersionAsync(version));
		}

		public async Task UpdateStadiaSDKVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.SDK.PlatformSDKVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdateStadiaSDKVersionAsync(version));
		}

		public async Task CreatePackageVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.PackageBuildVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreatePackageVersionAsync(version));
		}

		public async Task DeletePackageVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.PackageBuildVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.DeletePackageVersionAsync(version));
		}

		public async Task UpdatePackageVersionAsync(LORVIVIO.Services.Deployment.Contracts.DataContracts.Game.PackageBuildVersion version)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdatePackageVersionAsync(version));
		}

		/// <summary>
		/// Stability, automation and tracking async methods below keep the same parameters as their
		/// synchronous forms, including the machine name where those forms take one.
		/// </summary>
		public async Task CreateStabilityVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability.StabilityBuildVersion version, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreateStabilityVersionAsync(version, machineName));
		}

		public async Task DeleteStabilityVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability.StabilityBuildVersion version, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.DeleteStabilityVersionAsync(version, machineName));
		}

		public async Task UpdateStabilityVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Smoketest.Stability.StabilityBuildVersion version, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdateStabilityVersionAsync(version, machineName));
		}

		public async Task CreateAutomationVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation.AutomationBuildVersion version, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.CreateAutomationVersionAsync(version, machineName));
		}

		public async Task DeleteAutomationVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation.AutomationBuildVersion version, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.DeleteAutomationVersionAsync(version, machineName));
		}

		public async Task UpdateAutomationVersionAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Automation.AutomationBuildVersion version, String machineName)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdateAutomationVersionAsync(version, machineName));
		}

		/// <summary>
		/// The sync event is forwarded as is, and the returned Task completes once the awaited
		/// channel call does.
		/// </summary>
		public async Task TrackSyncAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking.SyncEvent syncEvent)
		{
			await ExecuteAsyncClientAction((channel) => channel.TrackSyncAsync(syncEvent));
		}

		public async Task TrackDetailedSyncAsync(
			LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking.DetailedSyncEvent syncEvent)
		{
			await ExecuteAsyncClientAction((channel) => channel.TrackDetailedSyncAsync(syncEvent));
		}

		/// <summary>
		/// This signature uses the string keyword where the synchronous form uses String. Both name
		/// the same type, so the two overloads accept the same arguments.
		/// </summary>
		public async Task UpdateStudioProxyChangelistAsync(string studio, UInt32 changelist)
		{
			await ExecuteAsyncClientAction((channel) => channel.UpdateStudioProxyChangelistAsync(studio, changelist));
		}

		#endregion // Asynchronous methods
	}
}
