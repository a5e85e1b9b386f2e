using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.Launcher.MinimalConfig;

namespace LORVIVIO.TechArt.Launcher.Console
{
    /// <summary>
    /// Console-based application for launching and monitoring program instances
    /// from a common launcher.
    /// </summary>
    public class LauncherHostConsoleApplication : RsBasicConsoleApplication
    {
        #region Enums

        private enum CtrlType
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            /// <summary>
            /// These values match the Windows console control codes; 3 and 4 are not used, so
            /// logoff is set to 5 explicitly.
            /// </summary>
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        #endregion // Enums

        #region Interops

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean SetConsoleCtrlHandler(EventHandler handler, Boolean add);

        [DllImport("user32.dll")]
        private static extern Boolean ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        private delegate Boolean EventHandler(CtrlType sig);

        /// <summary>
        /// Values for ShowWindow's nCmdShow argument.
        /// </summary>
        private const Int32 SW_HIDE = 0;
        private const Int32 SW_SHOW = 5;

        #endregion // Interops

        #region Variables
        
        private const String OPTION_AUTOMATION = "automation";
        private const String OPTION_BUILD_VALIDATION = "build_validation";
        private const String OPTION_CONFIG_FILE_PATH = "config_file";
        private const String OPTION_HEADLESS = "headless";
        /// <summary>
        /// Public, unlike the other option names, so it can be referenced from outside this class.
        /// </summary>
        public const String OPTION_LAUNCH_IDE = "launch_ide";
        private const String OPTION_KEEP_VISIBLE = "keep_visible";
        private const String OPTION_MAJOR_BUILD = "major_build";
        private const String OPTION_MINOR_BUILD = "minor_build";
        private const String OPTION_NATIVE_ARGS = "native_args";
        private const String OPTION_NO_AUTO_AFFINITY = "no_auto_affinity";
        private const String OPTION_NO_PERFORCE = "no_perforce";
        private const String OPTION_NO_RPC = "no_rpc";
        private const String OPTION_PROFILE = "profile";
        private const String OPTION_USE_LOCAL_LICENCE = "use_local_licence";

        /// <summary>
        /// Holds the console control delegate for the life of the process; it must stay referenced
        /// for as long as the native handler is registered.
        /// </summary>
        private static EventHandler _onConsoleCtrlEvent;
        private String[] _commandArgs;
        private String _nativeArgs;

        #endregion // Variables

        #region Properties

        /// <summary>
        /// Command option for controlling whether we should run in this application in
        /// batch process mode or not.
        /// </summary>
        protected Boolean CommandOptionAutomationMode
        {
            get { return CommandLineArgumentProvider.ContainsOption(OPTION_AUTOMATION); }
        }

        protected Boolean CommandOptionKeepVisible
        {
            get { return CommandLineArgumentProvider.ContainsOption(OPTION_KEEP_VISIBLE); }
        }

        /// <summary>
        /// Gets the value given after the launch ide option on the command line if present,
        /// otherwise null.
        /// </summary>
        protected String CommandOptionLaunchIde
        {
            get
            {
                if (CommandLineArgumentProvider.ContainsOption(OPTION_LAUNCH_IDE))
                {
                    // Unlike the other string options this is not lower cased, and it returns null
                    // when absent.
                    return CommandLineArgumentProvider[OPTION_LAUNCH_IDE].ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// The major build override specified by the user, if any.  Lower cased, and empty if not passed.
        /// </summary>
        protected String CommandOptionMajorBuildId
        {
            get
            {
                if (CommandLineArgumentProvider.ContainsOption(OPTION_MAJOR_BUILD))
                {
                    // Lower cased so build ids compare the same whatever case the user typed.
                    return CommandLineArgumentProvider[OPTION_MAJOR_BUILD].ToString().ToLower();
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The minor build override specified by the user, if any.  Lower cased, and empty if not passed.
        /// </summary>
        protected String CommandOptionMinorBuildId
        {
            get
            {
                if (CommandLineArgumentProvider.ContainsOption(OPTION_MINOR_BUILD))
                {
                    return CommandLineArgumentProvider[OPTION_MINOR_BUILD].ToString().ToLower();
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The mode the application should be booted in, as per command line
        /// argument. This defaults to the value of BuildValidationMode.None.
        /// </summary>
        protected BuildValidationMode CommandOptionBuildValidationMode
        {
            get
            {
                BuildValidationMode value = BuildValidationMode.None;
                BuildValidationMode parsedMode;
                // An unknown name or a number outside the defined values leaves the mode at None.
                // IsDefined is needed because TryParse accepts any numeric string, such as "7".
                if (CommandLineArgumentProvider.ContainsOption(OPTION_BUILD_VALIDATION)
                   && Enum.TryParse<BuildValidationMode>(CommandLineArgumentProvider[OPTION_BUILD_VALIDATION].ToString(), true, out parsedMode)
                   && Enum.IsDefined(typeof(BuildValidationMode), parsedMode))
                {
                    value = parsedMode;
                }
                return value;
            }
        }

        /// <summary>
        /// Command option for disabling automatic cpu affinity distribution between running instances.
        /// </summary>
        protected virtual Boolean CommandOptionNoAutoCpuAffinity
        {
            get { return CommandLineArgumentProvider.ContainsOption(OPTION_NO_AUTO_AFFINITY); }
        }

        /// <summary>
        /// Command option for disabling Perforce interaction.
        /// </summary>
        protected Boolean CommandOptionNoPerforce
        {
            get { return CommandLineArgumentProvider.ContainsOption(OPTION_NO_PERFORCE); }
        }

        protected Boolean CommandOptionNoRpc
        {
            get { return CommandLineArgumentProvider.ContainsOption(OPTION_NO_RPC); }
        }

        /// <summary>
        /// The preset id (or build if provided together, but preset takes precidence) specified by the
        /// user, if any.  Empty string if not passed.
        /// </summary>
        protected String CommandOptionProfileId
        {
            get
            {
                if (CommandLineArgumentProvider.ContainsOption(OPTION_PROFILE))
                {
                    // Lower cased like the build ids; returns an empty string rather than null
                    // when not passed.
                    return CommandLineArgumentProvider[OPTION_PROFILE].ToString().ToLower();
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Get whether we should disable using the licencing server.
        /// </summary>
        protected bool CommandOptionUseLocalLicence
        {
            get { return CommandLineArgumentProvider.ContainsOption(OPTION_USE_LOCAL_LICENCE); }
        }

        /// <summary>
        /// Get the configuration provider for the application.
        /// </summary>
        protected IConfigProvider ConfigProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Get whether we are running in headless mode
        /// </summary>
        private bool CommandOptionHeadless
        {
            get { return CommandLineArgumentProvider.ContainsOption(OPTION_HEADLESS); }
        }

        /// <summary>
        /// Launcher we should use for making the launch.
        /// </summary>
        private ILauncher Launcher { get; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="LauncherHostConsoleApplication"/> object
        /// using a specific <see cref="ILauncher"/> interface to handle the underlying launch
        /// process.
        /// </summary>
        /// <param name="launcher">
        /// Launcher interface implementation to use for making the launch.
        /// </param>
        public LauncherHostConsoleApplication(ILauncher launcher)
        {
            Launcher = launcher;

            // Every option must be registered here before the base class parses the arguments, or
            // the parser will not recognise it.
            RegisterCommandlineArg(OPTION_CONFIG_FILE_PATH, LongOption.ArgType.Required, "Configuration file override.");

            RegisterCommandlineArg(OPTION_MAJOR_BUILD, LongOption.ArgType.Required, "The major build we should boot into.");
            RegisterCommandlineArg(OPTION_MINOR_BUILD, LongOption.ArgType.Required, "The minor build we should boot into.");

            RegisterCommandlineArg(OPTION_BUILD_VALIDATION, LongOption.ArgType.Required, "Level of build validation that should be run. The value can be either \"none\", \"quick\" or \"full\". Default is \"none\"."); // none|quick|full
            RegisterCommandlineArg(OPTION_PROFILE, LongOption.ArgType.Required, "The preset we should boot with.");
            RegisterCommandlineArg(OPTION_AUTOMATION, LongOption.ArgType.None, "Boot in automation mode - doesn't send crash reports or preform full logging. This keeps compatibility with the native 'batch' option.");
            // Registered so it appears in the help text, but its value is taken out in
            // ConsoleStartup before parsing.
            RegisterCommandlineArg(OPTION_NATIVE_ARGS, LongOption.ArgType.Required, "Native args that will be passed directly through to the child application.");
            RegisterCommandlineArg(OPTION_NO_AUTO_AFFINITY, LongOption.ArgType.None, "Disables automatic cpu affinity distribution between running instances.");
            RegisterCommandlineArg(OPTION_NO_PERFORCE, LongOption.ArgType.None, "Indicates that we should override and skip any interaction with Perforce.");
            RegisterCommandlineArg(OPTION_NO_RPC, LongOption.ArgType.None, "Indicates that we should disable RPC functionality.");
            RegisterCommandlineArg(OPTION_KEEP_VISIBLE, LongOption.ArgType.None, "Indicates that we should could keep the launcher window open after the child application has loaded.");
            RegisterCommandlineArg(OPTION_LAUNCH_IDE, LongOption.ArgType.Required, "Specifies the absolute path to an IDE tool that the launcher should set up the environment for and launch rather than launching the application directly.");
            RegisterCommandlineArg(OPTION_USE_LOCAL_LICENCE, LongOption.ArgType.None, "Indicates that we should use a local licence and not obtain one from the licence server. Used by outsource who handle licences separately.");
            RegisterCommandlineArg(OPTION_HEADLESS, LongOption.ArgType.None, "Indicates that the launcher should not expect the launched app to create any GUI windows.");
        }

        #endregion // Constructor(s)

        #region Control Handler

        /// <summary>
        /// Gets the service of the specified type.
        /// </summary>
        /// <param name="serviceType">
        /// An object that specifies the type of service object to get. 
        /// </param>
        /// <returns>
        /// A service object of type serviceType, or null if there is no service object of type
        /// serviceType.
        /// </returns>
        public override object GetService(Type serviceType)
        {
            // Exposes the configuration loaded in ConsoleMain; this is null until it is loaded or
            // if the launcher needs none.
            if (serviceType == typeof(IConfigProvider))
            {
                return this.ConfigProvider;
            }

            return base.GetService(serviceType);
        }

        /// <summary>
        /// Event handler for our Launcher.LaunchCompleted event.
        /// </summary>
        public void OnLauncherLaunchComplete(Object sender, LauncherParameters launcherParameters)
        {
            // The window is hidden after a successful launch unless keep_visible was passed.
            if (!launcherParameters.KeepVisible)
                HideConsoleWindow();
        }

        /// <summary>
        /// Main routine that initializes the console application; called from the main
        /// static entry point method with the command-line arguments if this class has
        /// been instantiated.
        /// </summary>
        /// <returns>Console application return code</returns>
        protected override int ConsoleMain()
        {
            // Attempt to hide the console window.
            if (CommandOptionAutomationMode || CommandOptionHeadless)
                HideConsoleWindow();

            // Setup the console ctrl handler.
            _onConsoleCtrlEvent += OnConsoleOnCtrlEvent;
            // The delegate is held in a static field so the garbage collector cannot collect it
            // while the native console still holds a pointer to it; passing a temporary delegate
            // would leave the handler dangling.
            try
            {
                SetConsoleCtrlHandler(_onConsoleCtrlEvent, true);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No Windows console here: Ctrl+C reaches the same handler through the runtime.
                System.Console.CancelKeyPress += (sender, e) => OnConsoleOnCtrlEvent(CtrlType.CTRL_C_EVENT);
            }

            this.Launcher.LaunchCompleted += OnLauncherLaunchComplete;

            LaunchResult launchResult;
            try
            {
                LauncherParameters launcherParams = CreateLauncherParameters();

                // Intercept config creation for the minimal config - this allows it to configure itself
                // to avoid having to check in perforce updates for config changes.
                if (Launcher.ToolsConfigRequired())
                {
                    // Assigned before Run so that GetService can hand this provider to the
                    // launcher while it runs.
                    ConfigProvider = GetConfigProvider();
                    if (ConfigProvider == null)
                        throw new ConfigurationException("Failed to load required tools configuration data.");
                }

                // Kick off the launcher and parse the result.
                launchResult = Launcher.Run(launcherParams);
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, $"An unhandled exception occurred while running the {Launcher.AppFriendlyName} launch process.");
                launchResult = LaunchResult.Failure;
            }

            if (launchResult == LaunchResult.Failure)
            {
                // In automation mode a failure returns at once without showing the window or
                // waiting for a key, so unattended runs never block.
                if (!CommandOptionAutomationMode)
                {
                    ShowConsoleWindow();
                    Log.Warning("Launch failed. See errors above for details.");
                    Log.Message("Press any key to exit.");
                    // Blocks until a key press so the user can read the errors before the window
                    // closes.
                    System.Console.ReadKey();
                }
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Method that provides an extension point for sub-classes to add additional console
        /// startup code before the logging system is started.
        /// </summary>
        protected override bool ConsoleStartup(String[] arguments)
        {
            // Pulls the native_args value out before the base parser sees it, so the value is
            // forwarded unparsed even if it looks like launcher options. It accepts "--", "-" or
            // "/" as the prefix, for example "/native_args".
            Regex nativeArgsRegex = new Regex(@"^(\-\-|\-|\/)native_args$", RegexOptions.Compiled);
            List<String> commonArgs = new List<String>();
            for (int i = 0; i < arguments.Length; ++i)
            {
                String argument = arguments[i];
                // A trailing native_args with no following value is not consumed and stays in the
                // common arguments.
                if (nativeArgsRegex.IsMatch(argument) && i < arguments.Length - 1)
                {
                    _nativeArgs = arguments[i + 1];
                    // Skips the value just taken so it is not also added to the common arguments.
                    ++i;
                }
                else
                {
                    commonArgs.Add(argument);
                }
            }
            // Kept so that config loading can parse these same filtered arguments later;
            // GetConfigProvider relies on this having run first.
            _commandArgs = commonArgs.ToArray();

            return base.ConsoleStartup(_commandArgs);
        }

        /// <summary>
        /// Create the parameters used by the launcher.
        /// </summary>
        protected virtual LauncherParameters CreateLauncherParameters()
        {
            String configFilePathOverride = null;
            // Left null when not passed so the launcher can tell "no override" apart from a given
            // path.
            if (CommandLineArgumentProvider.ContainsOption(OPTION_CONFIG_FILE_PATH))
            {
                configFilePathOverride = CommandLineArgumentProvider[OPTION_CONFIG_FILE_PATH].ToString();
            }

            // The options that disable a feature (no_auto_affinity, no_perforce, no_rpc, headless)
            // are negated here into enabled flags.
            return new LauncherParameters(Log, this)
            {
                AutoCpuAffinityEnabled = !this.CommandOptionNoAutoCpuAffinity,
                AutomationMode = this.CommandOptionAutomationMode,
                IdePath = this.CommandOptionLaunchIde,
                KeepVisible = this.CommandOptionKeepVisible,
                PerforceEnabled = !this.CommandOptionNoPerforce,
                NativeCommandLineArguments = GetNativeArgs(),
                ProfileIdOverride = this.CommandOptionProfileId,
                BuildMajorIdOverride = this.CommandOptionMajorBuildId,
                BuildMinorIdOverride = this.CommandOptionMinorBuildId,
                BuildValidationMode = this.CommandOptionBuildValidationMode,
                ConfigurationFilePathOverride = configFilePathOverride,
                RpcEnabled = !this.CommandOptionNoRpc,
                UseLocalLicence = this.CommandOptionUseLocalLicence,
                WaitForWindow = !this.CommandOptionHeadless
            };
        }

        /// <summary>
        /// Retrieve arguments to be passed directly to the child application.
        /// </summary>
        protected virtual String GetNativeArgs()
        {
            // Returns an empty string rather than null when native_args was not given or had no
            // value.
            return _nativeArgs ?? String.Empty;
        }

        protected void HideConsoleWindow()
        {
            IntPtr handle = this.ConsoleWindowHandle;
            // There may be no console window, for example when the console is attached elsewhere;
            // in that case nothing is done.
            if (handle == IntPtr.Zero)
                return;

            ShowWindow(handle, SW_HIDE);
        }

        protected void ShowConsoleWindow()
        {
            IntPtr handle = this.ConsoleWindowHandle;
            // Does nothing when there is no console window handle.
            if (handle == IntPtr.Zero)
                return;

            ShowWindow(handle, SW_SHOW);
        }

        /// <summary>
        /// Performs a minimal config read.
        /// </summary>
        protected IConfigProvider GetConfigProvider(bool forceMinimal = false)
        {
            IToolsConfig toolsConfig = new ToolsConfig();

            // Tries the full configuration first. A ConfigurationException falls back to the
            // minimal config, but any other exception propagates to the caller.
            if (!forceMinimal)
            {
                try
                {
                    IConfig config = ConfigFactory.CreateConfig(Log, toolsConfig);
                    // Parses the filtered arguments from ConsoleStartup, so native_args and its
                    // value are not seen here.
                    CommandOptions options = new CommandOptions(config, _commandArgs, Options.ToArray(), true);
                    IProject project = options.Project;
                    IBranch branch = options.Branch;
                    return new ConfigProviderMinimal(config, project, branch);
                }
                catch (ConfigurationException ex)
                {
                    Log.Warning($"Falling back to MinimalConfig - Default config loading failed: [{ex.Message}]");
                    // Fall through.
                }
            }

            Log.Warning("Loading minimal config - not all data will be accessible.");

            // Produce minimal config from commandline arguments
            Getopt getopt = new Getopt(_commandArgs, Options.ToArray(), true);
            return MinimalConfigUtilities.GetMinimalConfigProvider(Log, toolsConfig, getopt);
        }

        private Boolean OnConsoleOnCtrlEvent(CtrlType ctrlType)
        {
            // Only Ctrl+C, Ctrl+Break and window close stop the child; logoff and shutdown are
            // passed on without forcing it closed.
            if (ctrlType == CtrlType.CTRL_BREAK_EVENT ||
                ctrlType == CtrlType.CTRL_CLOSE_EVENT ||
                ctrlType == CtrlType.CTRL_C_EVENT)
            {
                Log.Message($"Launcher received a cancellation signal through the console ({ctrlType}). The {Launcher.AppFriendlyName} subprocess will be terminated if still running.");
                Launcher.ForceClose();
                // Gives the child process a second to shut down before the handler returns,
                // because after a close event the process may be terminated as soon as the
                // handlers finish.
                Thread.Sleep(1000);
            }
            // Returning false passes the signal on to the next handler, so the default handling,
            // normally ending this process, still runs after the child has been closed.
            return false;
        }
        #endregion // Control Handler
    }

} // LORVIVIO.TechArt.Launcher.Console namespace
