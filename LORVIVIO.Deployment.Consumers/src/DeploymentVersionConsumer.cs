using LORVIVIO.Configuration.Services;
using LORVIVIO.Deployment.Common.ServiceContract;
using LORVIVIO.Deployment.Consumers.ServiceContracts;
using LORVIVIO.Model.Deployment.Game;
using LORVIVIO.Model.Deployment.Tools;
using LORVIVIO.Services.Common.Clients;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace LORVIVIO.Deployment.Consumers
{
    /// <summary>
    /// Each service call has a synchronous wrapper and an async pass-through. The synchronous ones
    /// swallow every exception: void calls fail silently, and queries return null instead. The
    /// async ones let the channel's exceptions reach the caller. Code moving between the two styles
    /// must change its error handling to match.
    /// </summary>
    public class DeploymentVersionConsumer : ConfigAwareClient<IDeploymentVersionServiceAsync>,
                                             IDeploymentVersionServiceAsync,
                                             IDeploymentVersionService
    {
        #region Constructor(s)
        /// <summary>
        /// Initialisation constructor.
        /// </summary>
        public DeploymentVersionConsumer(IServiceHostConfig config)
            : base(config)
        {
        }

        /// <summary>
        /// Initialisation constructor; for the Service Consumer TestHelper.
        /// </summary>
        /// <param name="binding">WCF binding.</param>
        /// <param name="remoteAddress">WCF URL endpoint.</param>
        public DeploymentVersionConsumer(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        #endregion // Constructor(s)

        #region IDeploymentVersionService Implementation
        /// <summary>
        /// Write a tools version out to the database.
        /// </summary>
        public void CreateToolsVersion(ToolsVersion toolVersion)
        {
            // If this call fails, the failure is swallowed and the caller cannot tell whether the
            // tools version was written.
            try
            {
                // Any exception from the channel, whether a fault, a timeout or a communication
                // error, stops here.
                this.Channel.CreateToolsVersion(toolVersion);
            }
            catch (Exception)
            {
                // Stop it from throwing
            }
        }

        /// <summary>
        /// Write a tools version out to the database.
        /// </summary>
        public async Task CreateToolsVersionAsync(ToolsVersion toolsVersion)
        {
            // Unlike CreateToolsVersion, channel exceptions reach the caller through the returned
            // task.
            await (this.Channel.CreateToolsVersionAsync(toolsVersion));
        }

        /// <summary>
        /// Update a tools version out to the database.
        /// </summary>
        public void UpdateToolsVersion(ToolsVersion toolVersion)
        {
            // If this call fails, the failure is swallowed, so a failed update looks the same as a
            // successful one.
            try
            {
                this.Channel.UpdateToolsVersion(toolVersion);
            }
            catch (Exception)
            {
                // Stop it from throwing
            }
        }

        /// <summary>
        /// Update a tools version out to the database.
        /// </summary>
        public async Task UpdateToolsVersionAsync(ToolsVersion toolVersion)
        {
            // Channel exceptions reach the caller through the returned task.
            await (this.Channel.UpdateToolsVersionAsync(toolVersion));
        }

        /// <summary>
        /// Write the given version of a build out to the database
        /// </summary>
        public void CreateGameVersion(GameBuildVersion gameVersion)
        {
            // If this call fails, the failure is swallowed and the caller gets no signal that the
            // game version was not written.
            try
            {
                this.Channel.CreateGameVersion(gameVersion);
            }
            catch (Exception)
            {
                // Stop it from throwing
            }
        }

        /// <summary>
        /// Write the given version of a build out to the database
        /// </summary>
        public async Task CreateGameVersionAsync(GameBuildVersion gameVersion)
        {
            // Channel exceptions reach the caller through the returned task.
            await (this.Channel.CreateGameVersionAsync(gameVersion));
        }

        /// <summary>
        /// Update a particular version of a build out to the database 
        /// </summary>
        public void UpdateGameVersion(GameBuildVersion gameVersion)
        {
            // If this call fails, the failure is swallowed, so a failed update is
            // indistinguishable from a successful one.
            try
            {
                this.Channel.UpdateGameVersion(gameVersion);
            }
            catch (Exception)
            {
                // Stop it from throwing
            }
        }

        /// <summary>
        /// Update a particular version of a build out to the database 
        /// </summary>
        public async Task UpdateGameVersionAsync(GameBuildVersion gameVersion)
        {
            // Channel exceptions reach the caller through the returned task.
            await (this.Channel.UpdateGameVersionAsync(gameVersion));
        }

        /// <summary>
        /// Remove the given version of a build from the database
        /// </summary>
        public void DeleteGameVersion(GameBuildVersion gameVersion)
        {
            // If this call fails, the failure is swallowed, so the version may still exist after
            // this returns.
            try
            {
                this.Channel.DeleteGameVersion(gameVersion);
            }
            catch (Exception)
            {
                // Stop it from throwing
            }
        }

        /// <summary>
        /// Remove the given version of a build from the database
        /// </summary>
        public async Task DeleteGameVersionAsync(GameBuildVersion gameVersion)
        {
            // Channel exceptions reach the caller through the returned task.
            await (this.Channel.DeleteGameVersionAsync(gameVersion));
        }

        /// <summary>
        /// Write the new build tracking info out to the database
        /// </summary>
        public void CreateBuildTracking(GameBuildTracking gameVersion)
        {
            // If this call fails, the failure is swallowed and no tracking row may have been
            // written.
            try
            {
                this.Channel.CreateBuildTracking(gameVersion);
            }
            catch (Exception)
            {
                // Stop it from throwing
            }
        }

        /// <summary>
        /// Write the new build tracking info out to the database
        /// </summary>
        public async Task CreateBuildTrackingAsync(GameBuildTracking gameVersion)
        {
            // Channel exceptions reach the caller through the returned task.
            await (this.Channel.CreateBuildTrackingAsync(gameVersion));
        }

        /// <summary>
        /// Get a list of all the tools versions
        /// </summary>
        public List<ToolsVersion> GetAllToolsVersions()
        {
            // A null result means the call failed. An empty list is a successful answer with no
            // rows.
            try
            {
                return this.Channel.GetAllToolsVersions();
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Get a list of all the tools versions
        /// </summary>
        public async Task<List<ToolsVersion>> GetAllToolsVersionsAsync()
        {
            // Channel exceptions reach the caller through the returned task. A null result is
            // never a failure signal here.
            return await (this.Channel.GetAllToolsVersionsAsync());
        }

        /// <summary>
        /// Get a list of all the tools versions for a particular game version
        /// </summary>
        /// <returns>list of tools versions</returns>
        public List<ToolsVersion> GetAllToolsVersionsForGameVersion(String major, String minor)
        {
            // A null result means the call failed, not that no tools versions match.
            try
            {
                return this.Channel.GetAllToolsVersionsForGameVersion(major, minor);
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Get a list of all the tools versions for a particular game version
        /// </summary>
        /// <returns>list of tools versions</returns>
        public async Task<List<ToolsVersion>> GetAllToolsVersionsForGameVersionAsync(String major, String minor)
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetAllToolsVersionsForGameVersionAsync(major, minor));
        }

        /// <summary>
        /// Fetch a particular version of a tool with a major and minor version
        /// </summary>
        public ToolsVersion GetToolVersion(String major, String minor)
        {
            // A null result covers both a failed call and anything the service itself returns as
            // null.
            try
            {
                return this.Channel.GetToolVersion(major, minor);
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Fetch a particular version of a tool with a major and minor version
        /// </summary>
        public async Task<ToolsVersion> GetToolVersionAsync(String major, String minor)
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetToolVersionAsync(major, minor));
        }

        /// <summary>
        /// Get a list of all the tools versions for a particular game version
        /// </summary>
        /// <returns>list of tools versions</returns>
        public List<ToolsVersion> GetAllToolsVersionsForMajorGameVersion(String major)
        {
            // A null result means the call failed, not that no tools versions match the major
            // version.
            try
            {
                return this.Channel.GetAllToolsVersionsForMajorGameVersion(major);
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Get a list of all the tools versions for a particular game version
        /// </summary>
        /// <returns>list of tools versions</returns>
        public async Task<List<ToolsVersion>> GetAllToolsVersionsForMajorGameVersionAsync(String major)
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetAllToolsVersionsForMajorGameVersionAsync(major));
        }

        /// <summary>
        /// Retrieve a list of all the build game versions
        /// </summary>
        public List<GameBuildVersion> GetAllGameVersions()
        {
            // GetLatestDeployedGameVersion and GetFirstUndeployedGameVersion call this and rely on
            // its null-on-failure behaviour.
            try
            {
                return this.Channel.GetAllGameVersions();
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Get the last build version that was successfully deployed
        /// </summary>
        public GameBuildVersion GetLatestDeployedGameVersion()
        {
            // The result is null in three cases: the service call failed, it returned no versions,
            // or none of them is marked deployed. Callers cannot tell these cases apart.
            GameBuildVersion latestDeployedBuild = null;
            // This goes through the synchronous wrapper, so a failed service call shows up as
            // null, not as an exception.
            IEnumerable<GameBuildVersion> possibleLatestBuilds = this.GetAllGameVersions();
            // Any is checked first so that an empty list returns null without being sorted.
            if (possibleLatestBuilds != null && possibleLatestBuilds.Any())
            {
                // Filtering after sorting still leaves the deployed entries in version order.
                // LastOrDefault then yields the highest one, or null when nothing is deployed.
                latestDeployedBuild = possibleLatestBuilds
                                        .OrderBy(gv => gv.MajorVersion)
                                        .ThenBy(gv => gv.MinorVersion)
                                        .Where(gv => gv.Deployed)
                                        .LastOrDefault();
            }
            return latestDeployedBuild;
        }

        /// <summary>
        /// Get the version of the build that is currently the next one to try and deploy to the builder machine
        /// 
        /// After selecting the last build deployed, iterate through all higher versions, choosing the first one
        /// that was not successfully deployed, but also has a version higher than the last successfully deployed version
        /// </summary>
        public GameBuildVersion GetFirstUndeployedGameVersion()
        {
            // The result stays null unless the service returned at least one version.
            GameBuildVersion nextBuildToDeploy = null;
            // A null here means the service call failed. An empty list means there are no
            // versions. Both lead to a null result.
            IEnumerable<GameBuildVersion> possibleLatestBuilds = this.GetAllGameVersions();
            if (possibleLatestBuilds != null && possibleLatestBuilds.Any())
            {
                // Where keeps the order from OrderBy/ThenBy, so LastOrDefault is the highest deployed
                // major/minor pair, or null when nothing is deployed. If two entries share a version,
                // the later one in the service's list wins, because OrderBy is stable.
                GameBuildVersion latestDeployed = possibleLatestBuilds
                                                    .OrderBy(gv => gv.MajorVersion)
                                                    .ThenBy(gv => gv.MinorVersion)
                                                    .Where(gv => gv.Deployed)
                                                    .LastOrDefault();

                // This picks the lowest undeployed version strictly above the latest deployed one.
                // For example, if 2.3 is deployed and 2.1, 2.4 and 3.0 are not, the result is 2.4.
                // Version 2.1 is skipped because it is below 2.3, even though it was never
                // deployed. With no newer undeployed version, the result is null. With nothing
                // deployed yet, the lowest undeployed version is picked.
                nextBuildToDeploy = possibleLatestBuilds.OrderBy(gv => gv.MajorVersion)
                                                        .ThenBy(gv => gv.MinorVersion)
                                                        .Where(gv => (gv.Deployed == false) && (latestDeployed == null || gv.MajorVersion > latestDeployed.MajorVersion || (gv.MajorVersion >= latestDeployed.MajorVersion && gv.MinorVersion > latestDeployed.MinorVersion)))
                                                        .FirstOrDefault();
            }
            return nextBuildToDeploy;
        }

        /// <summary>
        /// Retrieve a list of all the build game versions
        /// </summary>
        public async Task<List<GameBuildVersion>> GetAllGameVersionsAsync()
        {
            // Channel exceptions reach the caller through the returned task. The two
            // version-selection helpers use only the synchronous call.
            return await (this.Channel.GetAllGameVersionsAsync());
        }

        /// <summary>
        /// Given a major and minor version number, return the one build that matches
        /// </summary>
        public GameBuildVersion GetGameVersion(String major, String minor)
        {
            // A null result covers both a failed call and a version the service returns as null.
            try
            {
                return this.Channel.GetGameVersion(major, minor);
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Given a major and minor version number, return the one build that matches
        /// </summary>
        public async Task<GameBuildVersion> GetGameVersionAsync(String major, String minor)
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetGameVersionAsync(major, minor));
        }

        /// <summary>
        /// Retrieve a list of all the build tracking data
        /// </summary>
        public List<GameBuildTracking> GetAllGameTracking()
        {
            // A null result means the call failed. An empty list means there is no tracking data.
            try
            {
                return this.Channel.GetAllGameTracking();
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Retrieve a list of all the build tracking data
        /// </summary>
        public async Task<List<GameBuildTracking>> GetAllGameTrackingAsync()
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetAllGameTrackingAsync());
        }

        /// <summary>
        /// Return the list of everything in the database for a particular platform
        /// </summary>
        public List<GameBuildTracking> GetAllGameTrackingForPlatform(String platform)
        {
            // A null result means the call failed, not that the platform has no tracking rows.
            try
            {
                return this.Channel.GetAllGameTrackingForPlatform(platform);
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Return the list of everything in the database for a particular platform
        /// </summary>
        public async Task<List<GameBuildTracking>> GetAllGameTrackingForPlatformAsync(String platform)
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetAllGameTrackingForPlatformAsync(platform));
        }

        /// <summary>
        /// Return the list of everything in the database for a particular machine
        /// </summary>
        public List<GameBuildTracking> GetAllGameTrackingForMachine(String machine)
        {
            // A null result means the call failed, not that the machine has no tracking rows.
            try
            {
                return this.Channel.GetAllGameTrackingForMachine(machine);
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Return the list of everything in the database for a particular machine
        /// </summary>
        public async Task<List<GameBuildTracking>> GetAllGameTrackingForMachineAsync(String machine)
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetAllGameTrackingForMachineAsync(machine));
        }

        /// <summary>
        /// Return the tracking list item for the given machine and platform (should only be one possible)
        /// </summary>
        public GameBuildTracking GetGameTrackingForMachineAndPlatform(String machine, String platform)
        {
            // A null result covers both a failed call and a machine/platform pair the service
            // returns as null.
            try
            {
                return this.Channel.GetGameTrackingForMachineAndPlatform(machine, platform);
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Return the tracking list item for the given machine and platform (should only be one possible)
        /// </summary>
        public async Task<GameBuildTracking> GetGameTrackingForMachineAndPlatformAsync(String machine, String platform)
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetGameTrackingForMachineAndPlatformAsync(machine, platform));
        }

        /// <summary>
        /// Returns the full list of status results from everything in the database, excluding builds specifically ignored on a platform
        /// </summary>
        public List<GameBuildTracking> GetAllGameTrackingForAllMachines()
        {
            // A null result means the call failed. An empty list is a valid answer.
            try
            {
                return this.Channel.GetAllGameTrackingForAllMachines();
            }
            catch (Exception)
            {
                // Stop it from throwing
                return null;
            }
        }

        /// <summary>
        /// Returns the full list of status results from everything in the database, excluding builds specifically ignored on a platform
        /// </summary>
        public async Task<List<GameBuildTracking>> GetAllGameTrackingForAllMachinesAsync()
        {
            // Channel exceptions reach the caller through the returned task.
            return await (this.Channel.GetAllGameTrackingForAllMachinesAsync());
        }
        #endregion // IDeploymentVersionService Implementation
    } // DeploymentVersionConsumer
}
