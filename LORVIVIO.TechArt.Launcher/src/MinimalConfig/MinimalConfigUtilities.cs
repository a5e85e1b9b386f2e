/*
 * Builds a config provider on top of ConfigMinimal, choosing the project and branch from optional
 * command-line options. The project comes from the "project" option by exact name, otherwise it is
 * the first project. The branch comes from the "branch" option, otherwise from the project's
 * DefaultBranchName. The "dlc" option is rejected. Each failure throws NotSupportedException.
 */
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using System;
using System.Linq;

namespace LORVIVIO.TechArt.Launcher.MinimalConfig
{
    /// <summary>
    /// Static class that can provide a minimal config provider
    /// </summary>
    public static class MinimalConfigUtilities
    {
        #region Constants
        private static readonly string OPTION_BRANCH = "branch";
        private static readonly string OPTION_DLC = "dlc";
        private static readonly string OPTION_PROJECT = "project";
        #endregion

        #region Static Controller Methods
        /// <summary>
        /// Static creation method; returns a new config provider built on the minimal config.
        /// </summary>
        public static IConfigProvider GetMinimalConfigProvider(ILog log, IToolsConfig toolsConfig, Getopt commandLineOptions = null)
        {
            IConfig configMinimal = new ConfigMinimal(log, toolsConfig);

            IProject project;
            // ConfigMinimal exposes one project, so any "project" value other than its name yields
            // null and the exception below.
            if (commandLineOptions != null && commandLineOptions.HasOption(OPTION_PROJECT))
            {
                string coreProjectKey = commandLineOptions[OPTION_PROJECT].ToString();
                project = (configMinimal.Projects.FirstOrDefault(p => p.Name == coreProjectKey));
            }
            else
            {
                project = (configMinimal.Projects.FirstOrDefault());
            }

            if (null == project)
            {
                throw new NotSupportedException(
                    "Failed to load project. Tools root: [" + configMinimal.CurrentToolsBranch.ToolsRootDirectory + "]");
            }

            // Checked after the project is resolved, so a bad project name is reported before an
            // unsupported dlc option.
            if (commandLineOptions != null && commandLineOptions.HasOption(OPTION_DLC))
            {
                throw new NotSupportedException(
                    "Setting the dlc project is not yet supported by MinimalConfig");
            }

            string branchName = null;

            if (null != commandLineOptions && commandLineOptions.HasOption(OPTION_BRANCH))
            {
                branchName = commandLineOptions[OPTION_BRANCH].ToString();
            }
            else
            {
                // Only ProjectMinimal carries a default branch name; any other project type leaves
                // branchName null and throws.
                var projectMinimal = project as ProjectMinimal;
                if (projectMinimal != null)
                {
                    branchName = projectMinimal.DefaultBranchName;
                }

                if (string.IsNullOrEmpty(branchName))
                {
                    throw new NotSupportedException($"Default branch name was not found for project [{project.Name}]");
                }
            }
            
            IBranch branch;
            // Exact key lookup in the project's branch dictionary; an explicit "branch" option
            // skips the empty-name check above.
            if (!project.Branches.TryGetValue(branchName, out branch))
            {
                throw new NotSupportedException($"No branch could not be found matching name [{branchName}] within project [{project.Name}].");
            }

            return new ConfigProviderMinimal(configMinimal, project, branch);
        }
        #endregion
    }
}
