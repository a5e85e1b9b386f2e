using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Switching a configuration between its core project and one of its content-pack (DLC) projects.
    /// </summary>
    public static class ConfigDLCExtensions
    {
        #region Member Data
        /// <summary>
        /// The DLC project each configuration is switched to (none: the core project).
        /// </summary>
        private static readonly ConditionalWeakTable<IConfig, IProjectDLC> ms_activeDLC =
            new ConditionalWeakTable<IConfig, IProjectDLC>();
        #endregion // Member Data

        extension(IConfig config)
        {
            /// <summary>
            /// Point the configuration at the named DLC project, or back at the core project
            /// when the name is null or empty.
            /// </summary>
            /// <exception cref="NotSupportedException">The core project has no DLC of that name.</exception>
            public void SwitchDLC(String dlcName)
            {
                ms_activeDLC.Remove(config);
                if (String.IsNullOrEmpty(dlcName))
                    return;

                IProjectDLC dlc = config.Project.DLCProjects.FirstOrDefault(p => p.Name.Equals(dlcName, StringComparison.OrdinalIgnoreCase));
                if (null == dlc)
                    throw new NotSupportedException("DLC Project '" + dlcName + "' cannot be found.");
                ms_activeDLC.Add(config, dlc);
            }
        }
    }
}
