using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

namespace LORVIVIO.Interop.Incredibuild
{
    /// <summary>
    /// Incredibuild installation: where its console programs are and how its agent is set up.
    /// </summary>
    /// The installation folder comes from the environment variable RS_INCREDIBUILD_DIR when it is
    /// set, else from the installation's registry key, else the default installation folder.
    public static class Incredibuild
    {
        #region Constants
        /// <summary>
        /// Environment variable naming the installation folder (overrides the registry).
        /// </summary>
        public const String INSTALL_DIR_VARIABLE = "RS_INCREDIBUILD_DIR";

        /// <summary>
        /// Registry keys of the installation (64-bit and 32-bit views).
        /// </summary>
        private static readonly String[] REGISTRY_KEYS = new String[] {
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Xoreax\IncrediBuild\Builder",
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Xoreax\IncrediBuild\Builder" };

        /// <summary>
        /// Default installation folder.
        /// </summary>
        private const String DEFAULT_INSTALL_DIR = @"C:\Program Files (x86)\Xoreax\IncrediBuild";

        /// <summary>
        /// Name of the agent's Windows service.
        /// </summary>
        private const String AGENT_SERVICE_NAME = "IncrediBuild_Agent";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Installation folder.
        /// </summary>
        public static String InstallFolder
        {
            get
            {
                String folder = System.Environment.GetEnvironmentVariable(INSTALL_DIR_VARIABLE);
                if (!String.IsNullOrEmpty(folder))
                    return (folder);
                folder = ReadRegistry("Folder") as String;
                return (String.IsNullOrEmpty(folder) ? DEFAULT_INSTALL_DIR : folder);
            }
        }

        /// <summary>
        /// Absolute path to the XGE console (runs XGE XML interface files).
        /// </summary>
        public static String XgConsoleExecutablePath
        {
            get { return (Path.Combine(InstallFolder, "xgConsole.exe")); }
        }

        /// <summary>
        /// Absolute path to the build console (builds solutions and projects).
        /// </summary>
        public static String BuildConsoleExecutablePath
        {
            get { return (Path.Combine(InstallFolder, "BuildConsole.exe")); }
        }

        /// <summary>
        /// Installed version (empty if not installed).
        /// </summary>
        public static String Version
        {
            get
            {
                String version = ReadRegistry("VersionText") as String;
                if (!String.IsNullOrEmpty(version))
                    return (version);
                if (File.Exists(XgConsoleExecutablePath))
                    return (FileVersionInfo.GetVersionInfo(XgConsoleExecutablePath).FileVersion ?? String.Empty);
                return (String.Empty);
            }
        }

        /// <summary>
        /// Whether the agent is enabled; an installation without the setting is enabled when its
        /// console is present.
        /// </summary>
        public static bool IsAgentEnabled
        {
            get
            {
                Object value = ReadRegistry("Enabled");
                if (null != value)
                    return (Convert.ToInt32(value) != 0);
                return (File.Exists(XgConsoleExecutablePath));
            }
        }

        /// <summary>
        /// Whether the agent builds standalone (on this machine only).
        /// </summary>
        public static bool IsAgentStandalone
        {
            get
            {
                Object value = ReadRegistry("Standalone");
                return (null != value && Convert.ToInt32(value) != 0);
            }
        }

        /// <summary>
        /// Number of CPUs the agent is forced to use (0 when not forced).
        /// </summary>
        public static int AgentForceCPUCount
        {
            get
            {
                Object value = ReadRegistry("ForceCPUCount");
                return (null == value ? 0 : Convert.ToInt32(value));
            }
        }
        #endregion // Properties

        #region Static Methods
        /// <summary>
        /// Return whether the agent service is running. Where there is no service manager the
        /// console runs the tasks itself, so the agent counts as running when the console is
        /// present.
        /// </summary>
        public static bool IsAgentServiceRunning()
        {
            try
            {
                using (ServiceController service = new ServiceController(AGENT_SERVICE_NAME))
                    return (ServiceControllerStatus.Running == service.Status);
            }
            catch (Exception)
            {
                return (File.Exists(XgConsoleExecutablePath));
            }
        }
        #endregion // Static Methods

        #region Private Methods
        /// <summary>
        /// Read a value of the installation's registry key; null when absent.
        /// </summary>
        private static Object ReadRegistry(String name)
        {
            foreach (String key in REGISTRY_KEYS)
            {
                try
                {
                    Object value = Registry.GetValue(key, name, null);
                    if (null != value)
                        return (value);
                }
                catch (Exception)
                {
                    // No registry (or no access): the setting is absent.
                }
            }
            return (null);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Interop.Incredibuild namespace
