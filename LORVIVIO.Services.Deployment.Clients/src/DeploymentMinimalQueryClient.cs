/*
 * Exposes the minimal deployment queries for game builds, tools builds and game labels as a
 * client-side proxy. Each public method builds a lambda that calls the operation of the same name
 * on a channel, then hands that lambda to a helper inherited from ConfigClientBase, which runs it
 * and returns its result. Blocking methods go through ExecuteClientAction, and Task-returning
 * methods await ExecuteAsyncClientAction. The class keeps no state of its own beyond what the base
 * holds from the constructor, so its methods can be called in any order. Arguments, including null
 * or empty strings, reach the channel exactly as passed, with no checks here.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Game;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using System.Threading.Tasks;

namespace LORVIVIO.Services.Deployment.Clients
{
    /// <summary>
    /// Both interfaces share the simple name IDeploymentMinimalQueryService but live in different
    /// namespaces, so one set of public methods satisfies both implicitly. A signature added to
    /// either contract needs a matching method here. The channel type comes from the generic
    /// argument of the base, so lambdas can call only operations declared on the ServiceContracts
    /// contract.
    /// </summary>
    public class DeploymentMinimalQueryClient : 
        ConfigClientBase<LORVIVIO.Services.Deployment.Contracts.ServiceContracts.IDeploymentMinimalQueryService>, 
        LORVIVIO.Services.Deployment.Contracts.ServiceContracts.IDeploymentMinimalQueryService,
        LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server.IDeploymentMinimalQueryService
    {
        /// <summary>
        /// All three arguments go straight to ConfigClientBase, and this class stores none of them
        /// itself.
        /// </summary>
        public DeploymentMinimalQueryClient(IServer server, string uriScheme, ILog log)
            : base(server, uriScheme, log)
        {
        }

        public MinimalGameBuildVersion GetFirstUndeployedMinimalGameVersion(string branch)
        {
            // The lambda only captures branch. The remote call happens when the inherited helper
            // invokes the lambda, not when it is built here.
            return ExecuteClientAction(channel => channel.GetFirstUndeployedMinimalGameVersion(branch));
        }

        public List<MinimalToolsBuildVersion> GetAllMinimalToolsVersionBranches()
        {
            return ExecuteClientAction(channel => channel.GetAllMinimalToolsVersionBranches());
        }

        public List<MinimalToolsBuildVersion> GetAllMinimalToolsVersions(string branch)
        {
            return ExecuteClientAction(channel => channel.GetAllMinimalToolsVersions(branch));
        }

        /// <summary>
        /// Count arrives as a string and is not parsed or range-checked here, so any meaning of
        /// values like "10" or "" is decided beyond the channel.
        /// </summary>
        public List<MinimalToolsBuildVersion> GetMinimalToolsVersions(string branch, string count)
        {
            return ExecuteClientAction(channel => channel.GetMinimalToolsVersions(branch, count));
        }

        /// <summary>
        /// Major, minor and branch are all strings, so only their order keeps them apart. A caller
        /// that swaps major and minor gets no compile error, and the swapped values are simply
        /// forwarded.
        /// </summary>
        public MinimalToolsBuildVersion GetMinimalToolVersion(string major, string minor, string branch)
        {
            return ExecuteClientAction(channel => channel.GetMinimalToolVersion(major, minor, branch));
        }

        public MinimalToolsBuildVersion GetLatestDeployedMinimalToolsVersion(string branch)
        {
            return ExecuteClientAction(channel => channel.GetLatestDeployedMinimalToolsVersion(branch));
        }

        public List<MinimalGameBuildVersion> GetMinimalGameVersions(string branch, string count)
        {
            return ExecuteClientAction(channel => channel.GetMinimalGameVersions(branch, count));
        }

        public List<MinimalGameBuildVersion> GetAllMinimalGameVersionBranches()
        {
            return ExecuteClientAction(channel => channel.GetAllMinimalGameVersionBranches());
        }

        public List<MinimalGameBuildVersion> GetAllMinimalGameVersions(string branch)
        {
            return ExecuteClientAction(channel => channel.GetAllMinimalGameVersions(branch));
        }

        public MinimalGameBuildVersion GetMinimalGameVersion(string major, string minor, string branch)
        {
            return ExecuteClientAction(channel => channel.GetMinimalGameVersion(major, minor, branch));
        }

        public MinimalGameBuildVersion GetLatestDeployedMinimalGameVersion(string branch)
        {
            return ExecuteClientAction(channel => channel.GetLatestDeployedMinimalGameVersion(branch));
        }

        /// <summary>
        /// String and string name the same type, so these label methods match the lowercase
        /// contract signatures.
        /// </summary>
        public MinimalLabel GetLatestDeployedMinimalGameLabel(String branch)
        {
            return ExecuteClientAction(channel => channel.GetLatestDeployedMinimalGameLabel(branch));
        }

        public MinimalLabel GetPreviousDeployedMinimalGameLabel(String branch)
        {
            return ExecuteClientAction(channel => channel.GetPreviousDeployedMinimalGameLabel(branch));
        }

        public MinimalLabel GetPrebuiltMinimalGameLabel(String branch)
        {
            return ExecuteClientAction(channel => channel.GetPrebuiltMinimalGameLabel(branch));
        }

        public MinimalGameLabelPackage GetMinimalGameLabelPackage(string branch)
        {
            return ExecuteClientAction(channel => channel.GetMinimalGameLabelPackage(branch));
        }

        /// <summary>
        /// Because the method is async and awaits the helper, any exception thrown while starting
        /// the call is stored in the returned Task instead of being thrown at the call site. It
        /// surfaces only when the caller awaits.
        /// </summary>
        public async Task<MinimalGameBuildVersion> GetFirstUndeployedMinimalGameVersionAsync(string branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetFirstUndeployedMinimalGameVersionAsync(branch));
        }

        public async Task<List<MinimalToolsBuildVersion>> GetAllMinimalToolsVersionBranchesAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllMinimalToolsVersionBranchesAsync());
        }

        public async Task<List<MinimalToolsBuildVersion>> GetAllMinimalToolsVersionsAsync(string branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllMinimalToolsVersionsAsync(branch));
        }

        /// <summary>
        /// As in the blocking overload, count stays a string. A value such as "5" is passed on
        /// untouched, after branch.
        /// </summary>
        public async Task<List<MinimalToolsBuildVersion>> GetMinimalToolsVersionsAsync(string branch, string count)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetMinimalToolsVersionsAsync(branch, count));
        }

        public async Task<MinimalToolsBuildVersion> GetMinimalToolVersionAsync(string major, string minor, string branch)
        {
            // Argument order matches GetMinimalToolVersion: major, then minor, then branch.
            return await ExecuteAsyncClientAction(channel => channel.GetMinimalToolVersionAsync(major, minor, branch));
        }

        public async Task<MinimalToolsBuildVersion> GetLatestDeployedMinimalToolsVersionAsync(string branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestDeployedMinimalToolsVersionAsync(branch));
        }

        /// <summary>
        /// Unlike the blocking GetMinimalGameVersions, this overload takes count first and branch
        /// second, but interface callers pass branch then count, so the first value is forwarded
        /// first and the channel receives branch then count. Swapping the parameters here to
        /// match would silently change the meaning of every positional caller, and both arguments
        /// are strings, so the compiler would not catch it.
        /// </summary>
        public async Task<List<MinimalGameBuildVersion>> GetMinimalGameVersionsAsync(string count, string branch)
        {
            // Arguments reach the channel in the same positions they arrive in. Whatever a caller
            // supplies first is what the channel operation receives first, whichever name it
            // carries.
            return await ExecuteAsyncClientAction(channel => channel.GetMinimalGameVersionsAsync(count, branch));
        }

        public async Task<List<MinimalGameBuildVersion>> GetAllMinimalGameVersionBranchesAsync()
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllMinimalGameVersionBranchesAsync());
        }

        public async Task<List<MinimalGameBuildVersion>> GetAllMinimalGameVersionsAsync(string branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetAllMinimalGameVersionsAsync(branch));
        }

        public async Task<MinimalGameBuildVersion> GetMinimalGameVersionAsync(string major, string minor, string branch)
        {
            // Like its blocking counterpart, this forwards three unvalidated strings in major,
            // minor, branch order.
            return await ExecuteAsyncClientAction(channel => channel.GetMinimalGameVersionAsync(major, minor, branch));
        }

        public async Task<MinimalGameBuildVersion> GetLatestDeployedMinimalGameVersionAsync(string branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetLatestDeployedMinimalGameVersionAsync(branch));
        }

        public async Task<MinimalLabel> GetLatestDeployedMinimalGameLabelAsync(string branch)
        {
            // The async label queries mirror their blocking versions one for one, so a change to
            // one label operation needs the same change in its pair.
            return await ExecuteAsyncClientAction(channel => channel.GetLatestDeployedMinimalGameLabelAsync(branch));
        }

        public async Task<MinimalLabel> GetPreviousDeployedMinimalGameLabelAsync(string branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetPreviousDeployedMinimalGameLabelAsync(branch));
        }

        public async Task<MinimalLabel> GetPrebuiltMinimalGameLabelAsync(string branch)
        {
            return await ExecuteAsyncClientAction(channel => channel.GetPrebuiltMinimalGameLabelAsync(branch));
        }

        public async Task<MinimalGameLabelPackage> GetMinimalGameLabelPackageAsync(string branch)
        {
            // The package query is the last asynchronous mirror. Nothing is combined or cached
            // here, so each call makes a fresh request through the inherited helper.
            return await ExecuteAsyncClientAction(channel => channel.GetMinimalGameLabelPackageAsync(branch));
        }
    }
}
