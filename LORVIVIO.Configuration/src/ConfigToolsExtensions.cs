namespace LORVIVIO.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Short names of the configuration's tools directories and its projects by name.
    /// </summary>
    public static class ConfigToolsExtensions
    {
        extension(IConfig config)
        {
            /// <summary>
            /// Tools configuration directory.
            /// </summary>
            public String ToolsConfig
            {
                get { return (config.ToolsConfigDirectory); }
            }

            /// <summary>
            /// Path of the tools configuration file the configuration was read from.
            /// </summary>
            public String Filename
            {
                get { return ((config as Implementation.Config)?.Filename); }
            }

            /// <summary>
            /// Tools root directory.
            /// </summary>
            public String ToolsRoot
            {
                get { return (config.ToolsRootDirectory); }
            }

            /// <summary>
            /// Tools log directory.
            /// </summary>
            public String ToolsLogs
            {
                get { return (config.ToolsLogsDirectory); }
            }

            /// <summary>
            /// Tools binary directory.
            /// </summary>
            public String ToolsBin
            {
                get { return (config.ToolsBinDirectory); }
            }

            /// <summary>
            /// Tools temporary directory.
            /// </summary>
            public String ToolsTemp
            {
                get { return (config.ToolsTempDirectory); }
            }

            /// <summary>
            /// The core project's content-pack (DLC) projects by name.
            /// </summary>
            public IDictionary<String, IProject> DLCProjects
            {
                get { return (config.Project.DLCProjects.ToDictionary(p => p.Name, p => (IProject)p)); }
            }

            /// <summary>
            /// The core project and its content-pack projects by name.
            /// </summary>
            public IDictionary<String, IProject> AllProjects()
            {
                IDictionary<String, IProject> projects = config.DLCProjects;
                projects[config.Project.Name] = config.Project;
                return (projects);
            }
        }
    }
}
