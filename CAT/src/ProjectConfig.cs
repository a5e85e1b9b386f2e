using System;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace CAT
{
    /// <summary>
    /// The tools configuration and the project and branch the tool works on.
    /// </summary>
    public static class projectConfig
    {
        /// <summary>
        /// The tools configuration, with the DLC projects the project picker lists.
        /// </summary>
        public static CatConfig g_Config;

        /// <summary>
        /// The branch of the selected project.
        /// </summary>
        public static IBranch branch;

        /// <summary>
        /// The selected project.
        /// </summary>
        public static IProject targetProject;

        /// <summary>
        /// Reads the tools configuration and starts on the core project's default branch.
        /// </summary>
        public static void init()
        {
            IConfig config = ConfigFactory.CreateConfig(LogFactory.ApplicationLog);
            g_Config = new CatConfig(config);
            targetProject = config.Project;
            branch = config.Project.DefaultBranch;
        }
    }

    /// <summary>
    /// The tools configuration and its DLC projects by name, kept so that entries added to the
    /// picker's list stay in it.
    /// </summary>
    public class CatConfig
    {
        public IConfig Config { get; private set; }

        public IDictionary<string, IProject> DLCProjects { get; private set; }

        public CatConfig(IConfig config)
        {
            this.Config = config;
            this.DLCProjects = config.DLCProjects;
        }
    }
}
