using System;
using System.Collections.Generic;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.TechArt.Launcher
{
    /// <summary>
    /// Parameters goverining launcher behaviour.
    /// </summary>
    public class LauncherParameters
    {
        /// <summary>
        /// Log object.
        /// </summary>
        public ILog Log { get; }

        /// <summary>
        /// Service provider.
        /// </summary>
        public ITypedServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Whether to modify CPU affinity mask.
        /// </summary>
        public bool AutoCpuAffinityEnabled { get; set; }

        /// <summary>
        /// Whether to run the launcher in automation mode.
        /// </summary>
        public bool AutomationMode { get; set; }

        /// <summary>
        /// Explicitly override the build version ID (Major).
        /// </summary>
        public string BuildMajorIdOverride { get; set; }

        /// <summary>
        /// Explicitly override the build version ID (Minor).
        /// </summary>
        public string BuildMinorIdOverride { get; set; }

        /// <summary>
        /// Explicitly override what build the launch should be fetched.
        /// </summary>
        public BuildValidationMode BuildValidationMode { get; set; }

        /// <summary>
        /// Explicitly override the path of the configuration path.
        /// </summary>
        public string ConfigurationFilePathOverride { get; set; }

        /// <summary>
        /// Whether to skip configuration and use the default configuration path.
        /// </summary>
        public bool Headless { get; set; }

        /// <summary>
        /// Whether to keep the launcher visible.
        /// </summary>
        public bool KeepVisible { get; set; }

        /// <summary>
        /// Native command line arguments.
        /// </summary>
        /// <remarks>
        /// This parameters supplied via the command line have been
        /// fully parsed and are to be passed along to the native 
        /// launch process.
        /// </remarks>
        public string NativeCommandLineArguments { get; set; }

        /// <summary>
        /// Explicitly override the profile ID for launcher parameters.
        /// </summary>
        public string ProfileIdOverride { get; set; }

        /// <summary>
        /// Whether RPC connection is enabled for launch.
        /// </summary>
        public bool RpcEnabled { get; set; }

        /// <summary>
        /// Explicitly override how we should handle RDP sessions.
        /// </summary>
        public RDPSessionHandlingMode? RdpSessionHandling { get; set; }

        /// <summary>
        /// Trailing arguments (i.e. auto run scripts with arguments).
        /// </summary>
        /// <remarks>
        /// This arguments will be passed to a renamed RAGE auto-run 
        /// scripts folder.  The payload on its own must be supplied
        /// after the double-hyphen launcher configuration options.
        /// 
        /// For example:
        /// 
        ///     -- script1.rbs script2.rb "This is an argument"
        ///     
        /// Would pass the following files to the script paths:
        ///     - script1.rbs
        ///     - script2.rb
        ///     
        /// The arguments can be accessed through the commandline
        /// arguments in the script.
        /// </remarks>
        public IReadOnlyList<string> TrailingArguments { get; set; }

        /// <summary>
        /// Whether the local user setting should be ignored.
        /// </summary>
        public bool UseLocalLicence { get; set; }

        /// <summary>
        /// The absolute path to an IDE executable to start
        /// before launch.
        /// </summary>
        public string IdePath { get; set; }

        #region Derived-State

        /// <summary>
        /// Whether Perforce is enabled for launch.
        /// </summary>
        public bool PerforceEnabled { get; set; } = true;

        /// <summary>
        /// Whether the Launcher should attempt to wait for the 
        /// native launch window to appear.
        /// </summary>
        public bool WaitForWindow { get; set; } = true;

        /// <summary>
        /// Whether the Launcher should start an IDE if one is
        /// configured.
        /// </summary>
        public bool LaunchIde
        {
            // Derived from IdePath alone; null, empty or whitespace-only paths all mean no IDE is
            // started, so there is no separate switch to keep in sync.
            get
            { return (!String.IsNullOrWhiteSpace(this.IdePath)); }
        }
        #endregion // Derived-State

        #region Constructor(s)
        /// <summary>
        /// Log and service provider are fixed at construction and have no setters; every other
        /// option is a mutable property filled in after the object exists.
        /// </summary>
        public LauncherParameters(ILog log, ITypedServiceProvider serviceProvider)
        {
            // Stored as given; nothing here rejects a null log or provider, so a null only
            // surfaces when a caller first uses it.
            this.Log = log;
            this.ServiceProvider = serviceProvider;
        }
        #endregion // Constructor(s)
    }
}
