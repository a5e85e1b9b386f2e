/*
 * Hosts a launcher inside a WPF application. It turns command-line options into launcher
 * parameters, shows a splash window and an optional tray icon, and runs the launcher on a
 * background task. Startup runs in this order: SetStartArguments splits off native arguments,
 * CreateMainWindow creates the splash view model and log target, and OnMainWindowShown captures
 * the window handle and starts RunLauncher on a long-running task. RunLauncher subscribes to the
 * launcher's events, loads tools config when required, builds the parameters once, and re-runs the
 * launcher whenever it asks for options. It then sets the exit code and forces exit. UI work from
 * that task goes through Dispatcher.Invoke, and the launcher calls back through the
 * ILauncherUserInterfaceService members for progress, dialogs and tray items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Controls.Commands;
using LORVIVIO.Editor.Controls.Settings;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;
using LORVIVIO.TechArt.Launcher.Exceptions;
using LORVIVIO.TechArt.Launcher.MinimalConfig;
using LORVIVIO.TechArt.UI;
using LORVIVIO.TechArt.UI.Extensions;
using LORVIVIO.TechArt.UI.ViewModels;
using LORVIVIO.TechArt.Utilities;

namespace LORVIVIO.TechArt.Launcher.UI
{
    /// <summary>
    /// Every key shares one group GUID, and only the name string tells them apart.
    /// </summary>
    public static class SettingKeys
    {
        private static readonly Guid _devOptionsGroup = new Guid("2B529178-886C-4348-91BF-26F9618F440A");

        public static SettingStoreKey KeepLauncherVisible = new SettingStoreKey(_devOptionsGroup, "KeepLauncherVisible");
        
        public static SettingStoreKey NativeArguments = new SettingStoreKey(_devOptionsGroup, "NativeArguments");
        
        public static SettingStoreKey PerforceEnabled = new SettingStoreKey(_devOptionsGroup, "PerforceEnabled");
        
        public static SettingStoreKey SelectedBuildMajorId = new SettingStoreKey(_devOptionsGroup, "SelectedBuildMajorId");
        
        public static SettingStoreKey SelectedBuildMinorId = new SettingStoreKey(_devOptionsGroup, "SelectedBuildMinorId");
        
        public static SettingStoreKey SelectedProfileId = new SettingStoreKey(_devOptionsGroup, "SelectedProfileId");
    }

    public abstract class LauncherHostBasicApplication : RsBasicApplication, ILauncherUserInterfaceService
    {
        #region Launcher Application Constants
        public override String AuthorEmailAddress => "launcher.support@studio.example";

        #endregion // Launcher Application Constants

        #region Command line options

        /// <summary>
        /// These option properties read CommandLineArguments on each access, so they reflect
        /// whatever SetStartArguments last parsed.
        /// </summary>
        protected Boolean CommandOptionAutomationMode => CommandLineArguments.HasOption("automation");
 
        protected Boolean CommandOptionDevelopmentMode => CommandLineArguments.HasOption("dev");

        /// <summary>
        /// RunLauncher sets this from the dev option at start and sets it to true again when the
        /// launcher requests options. ShowDevOptionsDialog clears it after showing the dialog.
        /// </summary>
        protected Boolean ShowDevOptions { get; set; }

        protected Boolean CommandOptionKeepVisible => CommandLineArguments.HasOption("keep_visible");

        /// <summary>
        /// The build id is lowercased. When the option is absent it is an empty string, and
        /// CreateLauncherParameters passes that value as the override.
        /// </summary>
        protected String CommandOptionMajorBuildId =>
            CommandLineArguments.HasOption("major_build")
                ? this.CommandLineArguments["major_build"].ToString().ToLower()
                : String.Empty;

        protected String CommandOptionMinorBuildId =>
            CommandLineArguments.HasOption("minor_build")
                ? this.CommandLineArguments["minor_build"].ToString().ToLower()
                : String.Empty;

        /// <summary>
        /// Falls back to Quick when the option is missing, unparsable or undefined. Parsing ignores
        /// case, and Enum.TryParse also accepts numeric strings. For example, "42" parses, but
        /// IsDefined rejects it unless 42 is a member.
        /// </summary>
        protected BuildValidationMode CommandOptionBuildValidationMode
        {
            get
            {
                BuildValidationMode validationMode = BuildValidationMode.Quick;
                BuildValidationMode temp;
                if (this.CommandLineArguments.HasOption("build_validation") &&
                    Enum.TryParse(CommandLineArguments["build_validation"].ToString(), true, out temp) &&
                    Enum.IsDefined(typeof(BuildValidationMode), temp))
                {
                    validationMode = temp;
                }

                return validationMode;
            }
        }

        /// <summary>
        /// Uses the same parse-and-validate pattern as build validation, but yields null rather
        /// than a default, so callers can tell an absent or invalid option from a chosen mode.
        /// </summary>
        protected RDPSessionHandlingMode? CommandOptionRdpSessionHandlingMode
        {
            get
            {
                RDPSessionHandlingMode? rdpSessionHandlingMode = null;
                RDPSessionHandlingMode temp;
                if (this.CommandLineArguments.HasOption("rdp_mode") &&
                    Enum.TryParse(CommandLineArguments["rdp_mode"].ToString(), true, out temp) &&
                    Enum.IsDefined(typeof(RDPSessionHandlingMode), temp))
                {
                    rdpSessionHandlingMode = temp;
                }

                return rdpSessionHandlingMode;
            }
        }

        /// <summary>
        /// This is virtual so a derived host can change how the affinity flag is decided. It feeds
        /// AutoCpuAffinityEnabled in inverted form.
        /// </summary>
        protected virtual Boolean CommandOptionNoAutoCpuAffinity => CommandLineArguments.HasOption("no_auto_affinity");

        /// <summary>
        /// Its only use is in inverted form, as WaitForWindow in CreateLauncherParameters.
        /// </summary>
        private Boolean CommandOptionHeadless => CommandLineArguments.HasOption("headless");

        protected Boolean CommandOptionNoPerforce => CommandLineArguments.HasOption("no_perforce");

        protected Boolean CommandOptionNoRpc => CommandLineArguments.HasOption("no_rpc");

        protected String CommandOptionProfileId =>
            CommandLineArguments.HasOption("profile")
                ? this.CommandLineArguments["profile"].ToString().ToLower()
                : String.Empty;

        protected Boolean CommandOptionUseLocalLicence => CommandLineArguments.HasOption("use_local_licence");
        
        #endregion // Command line options

        #region Protected Properties

        protected ILauncher Launcher { get; }

        /// <summary>
        /// Stays null unless RunLauncher finds that the launcher requires tools config. GetService
        /// and the tray tooltip tolerate null, but OnShowLauncherLog dereferences it inside its try
        /// block.
        /// </summary>
        protected IConfigProvider ConfigProvider { get; set; }

        /// <summary>
        /// Set only in OnMainWindowShown, because the native handle exists only once the window has
        /// been shown.
        /// </summary>
        protected IntPtr MainWindowHandle { get; private set; }

        /// <summary>
        /// Null until CreateMainWindow runs. SetProgressIndeterminate and SetProgressPercentage
        /// guard against that.
        /// </summary>
        protected SplashScreenViewModel SplashScreenViewModel { get; private set; }
        
        protected TrayIcon TrayIcon { get; private set; }

        /// <summary>
        /// When this is false, TrayIcon is never created and stays null, so the tray members return
        /// through their null-conditional calls without doing anything.
        /// </summary>
        protected virtual Boolean EnableTrayIcon { get; } = true;

        #endregion // Protected Properties

        #region Constructors

        /// <summary>
        /// Because options are registered in the constructor, they are known before any
        /// SetStartArguments call parses the arguments.
        /// </summary>
        public LauncherHostBasicApplication(ILauncher launcher) : base()
        {
            Launcher = launcher;

            foreach (var (name, type, shortcut) in LauncherGuiCommon.GetCommandLineOptions())
            {
                RegisterCommandlineArg(name, type, shortcut);
            }

            LauncherGuiCommon.RegisterSettings(SettingsStore);

            // Closing the splash window, which is the main window, ends the application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
        #endregion // Constructors


        #region IServiceProvider

        /// <summary>
        /// Answers ILauncherUserInterfaceService with this instance and IConfigProvider with the
        /// current provider, which may be null. It returns null for ICommandOptionsProvider instead
        /// of deferring to the base, and sends every other type to the base.
        /// </summary>
        public override object GetService(Type serviceType)
        {
            if (serviceType == typeof(ILauncherUserInterfaceService))
            {
                return this;
            }
            else if (serviceType == typeof(IConfigProvider))
            {
                return ConfigProvider;
            }
            else if (serviceType == typeof(ICommandOptionsProvider))
            {
                return null;
            }
            else
            {
                return base.GetService(serviceType);
            }
        }
        #endregion // IServiceProvider
        /// <summary>
        /// Holds the native arguments stripped out by SetStartArguments. GetNativeArgs maps null to
        /// an empty string.
        /// </summary>
        String _nativeArgs = "";
        public override bool SetStartArguments(string[] arguments)
        {
            // Move native option args into a separate storage
            // Calling base implementation with clean args only, results of this call are 
            // stored internally in CommandLineArguments.Arguments
            (_nativeArgs, arguments) = LauncherGuiCommon.SeparateNativeArgs(arguments); 
            return base.SetStartArguments(arguments);
        }

        /// <summary>
        /// Runs synchronously on the tray icon's dispatcher, because menu items are UI objects. It
        /// does nothing when there is no tray icon.
        /// </summary>
        public void AddTrayIconMenuItem(string label, Action<Object> actionMethod)
        {
            TrayIcon?.Dispatcher?.Invoke(() =>
                {
                    RsMenuItem item = TrayIcon.MakeMenuItem(label, actionMethod);
                    TrayIcon.AddMenuItems(item);
                });
        }

        /// <summary>
        /// preselectCancel is passed negated, so the helper receives the opposite flag.
        /// </summary>
        public bool ShowConfirmContinueDialogTimed(string message, string title, TimeSpan timeout,
            bool preselectCancel = true, string okText = "Continue", string cancelText = "Cancel")
            => LauncherGuiCommon.ShowConfirmContinueDialogTimed(Dispatcher, message, title,
                timeout, !preselectCancel, okText, cancelText);

        /// <summary>
        /// The global tools setting is checked before the no_perforce option. When both disable
        /// Perforce, only the first warning is logged.
        /// </summary>
        public virtual LauncherParameters CreateLauncherParameters()
        {
            // Create Launcher parameters
            Boolean vcEnabled = true;
            if (ConfigProvider != null && false == ConfigProvider.Config.VersionControlEnabled)
            {
                Log.Warning("Perforce disabled through global tools setting. This may cause inconsistent behaviour or the launch may fail all together.");
                vcEnabled = false;
            }
            else if (this.CommandOptionNoPerforce)
            {
                Log.Warning("Perforce disabled through command line option. This should only be used during testing as you might get inconsistent behaviour or the launch may fail all together.");
                vcEnabled = false;
            }

            // Unlike the profile and build ids, the config file path is not lowercased. It stays
            // null when the option is absent.
            String configFilePath = null;
            if (this.CommandLineArguments.HasOption("config_file"))
            {
                configFilePath = this.CommandLineArguments["config_file"].ToString();
            }

            // Each override is read from the parsed command line at this moment. Auto-affinity,
            // RPC and window waiting are the inverses of the no_auto_affinity, no_rpc and headless
            // flags.
            return new LauncherParameters(Log, this)
            {
                AutoCpuAffinityEnabled = !this.CommandOptionNoAutoCpuAffinity,
                AutomationMode = this.CommandOptionAutomationMode,
                KeepVisible = this.CommandOptionKeepVisible,
                PerforceEnabled = vcEnabled,
                NativeCommandLineArguments = GetNativeArgs(),
                ProfileIdOverride = CommandOptionProfileId,
                BuildMajorIdOverride = CommandOptionMajorBuildId,
                BuildMinorIdOverride = CommandOptionMinorBuildId,
                BuildValidationMode = CommandOptionBuildValidationMode,
                ConfigurationFilePathOverride = configFilePath,
                RdpSessionHandling = CommandOptionRdpSessionHandlingMode,
                RpcEnabled = !this.CommandOptionNoRpc,
                UseLocalLicence = CommandOptionUseLocalLicence,
                WaitForWindow = !CommandOptionHeadless,
                TrailingArguments = CommandLineArguments.TrailingOptions
            };
        }

        public IEmailReportInfo ShowEmailReportDialog(string heading, string title, string message, IEnumerable<string> filePaths)
            => LauncherGuiCommon.ShowEmailReportDialog(Dispatcher, heading, title, message, filePaths);

        /// <summary>
        /// Show a dialog box with dev options and block and call to it closes
        /// </summary>
        /// <param name="launcherConfig"></param>
        /// <param name="launcherParameters"></param>
        /// <returns>Potentially modified launcher parameters</returns>
        public LauncherParameters ShowDevOptionsDialog(Configuration launcherConfig, LauncherParameters launcherParameters)
        {
            // The dialog opens only when ShowDevOptions is set. Dispatcher.Invoke blocks the
            // calling background thread until the dialog helper returns. The method returns the
            // same instance it was given, so any change is made in place.
            if (ShowDevOptions)
            {
                Dispatcher?.Invoke(() =>  LauncherGuiCommon.ShowDevOptionsDialog(MainWindow, Launcher, launcherConfig, launcherParameters, SplashScreenViewModel, SettingsStore));
                // Clearing the flag makes later calls return the parameters untouched until
                // options are requested again.
                ShowDevOptions = false;

                ProcessCancellation();
            }

            return launcherParameters;
        }

        /// <summary>
        /// Handles Launcher.ConfigurationCompleted, which RunLauncher subscribes to before running
        /// the launcher.
        /// </summary>
        public void OnLauncherConfigurationComplete(Object sender, Configuration launcherConfig)
        {

            LauncherGuiCommon.PopulateSplashScreen(Launcher, launcherConfig, SplashScreenViewModel, ConfigProvider);

            TrayIcon?.Dispatcher?.Invoke(() =>
            {
                // For a DLC project, the core project's name is prefixed. For example, a core
                // "Base" with DLC "Pack" gives "Base - Pack".
                String projectNameInfo = ConfigProvider?.Project.FriendlyName;
                if (ConfigProvider?.Project is IProjectDLC)
                {
                    projectNameInfo = (ConfigProvider.Project as IProjectDLC).CoreProject.FriendlyName + " - " + projectNameInfo;
                }

                // With no config provider, the tooltip ends after the profile. For example, app
                // "Game", builds "dev" and "123" and profile "default" give "Game - dev 123
                // [default]".
                TrayIcon.ToolTipText = Launcher.AppFriendlyName + " - " + launcherConfig.ActiveBuildMajor.Id
                    + " " + launcherConfig.ActiveBuildMinor.Id + " [" + launcherConfig.ActiveProfile.Id + "]"
                    + (ConfigProvider == null ? "" : " - " + projectNameInfo + " [" + ConfigProvider.Branch.Name + "]");

                RsMenuItem focusItem = TrayIcon.MakeMenuItem("Show " + Launcher.AppFriendlyName + " Window",
                                                             OnFocusLaunchedApp);
                RsMenuItem showLogItem = TrayIcon.MakeMenuItem("Show Launcher Log", OnShowLauncherLog);
                TrayIcon.AddMenuItems(focusItem, new Separator(), showLogItem);
                // Double-clicking the tray icon runs the same command as the focus menu item.
                TrayIcon.DoubleClickCommand = focusItem.Command;
            });
        }

        public void OnLauncherLaunchComplete(Object sender, LauncherParameters launcherParameters)
        {
            LauncherGuiCommon.OnLauncherLaunchComplete(Dispatcher, Log, SplashScreenViewModel, CentreMainWindowToScreen, launcherParameters);
        }

        public void ProcessCancellation()
            => LauncherGuiCommon.ProcessCancellation(SplashScreenViewModel);

        /// <summary>
        /// Runs on the long-running task started in OnMainWindowShown, so every UI change inside it
        /// is marshalled through a dispatcher.
        /// </summary>
        public virtual void RunLauncher()
        {
            // Allow the dev options to be opened from the dev command arg.
            ShowDevOptions = CommandOptionDevelopmentMode;

            // Handlers are attached before Run, so they receive the launcher's events raised
            // during the run.
            Launcher.ConfigurationCompleted += OnLauncherConfigurationComplete;
            Launcher.LaunchCompleted += OnLauncherLaunchComplete;

            if (EnableTrayIcon)
            {
                Dispatcher.Invoke(() => TrayIcon = new TrayIcon());
            }

            // Starts as Failure, so an exception before Run returns still leads to exit code 1 and
            // the log being shown.
            LaunchResult launchResult = LaunchResult.Failure;
            try
            {
                // Create configuration - which can change based on the launcher
                Int32 retryLaunch = 0;
                // Only launchers that require tools config load it here; otherwise ConfigProvider
                // stays unset, and members that read ConfigProvider.Config, such as
                // OnShowLauncherLog, depend on it being set.
                if (this.Launcher.ToolsConfigRequired())
                {
                    // A null provider raises ConfigurationException, which the outer catch logs,
                    // leaving the result as Failure.
                    this.ConfigProvider = GetConfigProvider();
                    if (this.ConfigProvider == null)
                        throw new LORVIVIO.Configuration.ConfigurationException("Failed to load required tools configuration data.");
                }

                // The parameters are built once, and every retry of the loop reuses this same
                // instance.
                LauncherParameters launcherParameters = CreateLauncherParameters();
                do
                {
                    try
                    {
                        launchResult = this.Launcher.Run(launcherParameters);
                        // Setting -1 ends the loop after a normal return. As a trace, retryLaunch
                        // starts at 0, becomes 1 on LaunchOptionsRequestedException and repeats,
                        // then becomes -1 on success and exits. Any other exception leaves the
                        // loop for the outer catch.
                        retryLaunch = -1;
                    }
                    catch (LaunchOptionsRequestedException)
                    {
                        // remove the icon from the tray and re-add it to ensure it is processing messages
                        if (EnableTrayIcon)
                        {
                            TrayIcon?.Dispatcher.Invoke(() => TrayIcon.Dispose());
                            Dispatcher.Invoke(() => TrayIcon = new TrayIcon());
                        }

                        SplashScreenViewModel.OptionsRequested = false;
                        SplashScreenViewModel.CanCancel = true;
                        // Setting ShowDevOptions makes ShowDevOptionsDialog open the dialog on its
                        // next call during the retried run.
                        this.ShowDevOptions = true;
                        retryLaunch++;
                    }
                } while (retryLaunch >= 1);
            }
            catch (Exception ex)
            {
                // When a debugger is attached, execution stops here before the error is logged, so
                // the exception can be inspected.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                Log.ToolError("An unhandled exception occurred while running the launcher: {0}", ex.Message);
            }

            // The exit code is 0 for any result other than Failure, and 1 for Failure.
            Int32 exitCode = 0;
            // If a log was produced task user to log file automatically if not in automation mode
            if (launchResult == LaunchResult.Failure)
            {
                if (!CommandOptionAutomationMode)
                {
                    OnShowLauncherLog();
                }
                exitCode = 1;
            }

            // The tray icon is disposed on its own dispatcher before the exit code is set and
            // ForceExit is dispatched to the application thread.
            TrayIcon?.Dispatcher.Invoke(() => TrayIcon.Dispose());
            Environment.ExitCode = exitCode;
            Dispatcher.Invoke(ForceExit);
        }

        /// <summary>
        /// Does nothing when the splash view model has not been created yet.
        /// </summary>
        public void SetProgressIndeterminate(Boolean newState)
        {
            if (null == SplashScreenViewModel)
                return;
            SplashScreenViewModel.ProgressIndeterminate = newState;
        }

        public void SetProgressMessage(String progressMessage)
        {
            // Trailing dots are trimmed, so "Loading..." is shown as "Loading".
            SplashScreenViewModel.ProgressMessage = progressMessage.TrimEnd('.');
        }

        public void SetProgressPercentage(Double progressPercentage)
        {
            if (null == SplashScreenViewModel)
                return;
            
            // Reporting a percentage switches the bar out of indeterminate mode.
            if (SplashScreenViewModel.ProgressIndeterminate)
                SplashScreenViewModel.ProgressIndeterminate = false;
            SplashScreenViewModel.ProgressValue = progressPercentage;
        }

        public void ShowBalloonTip(String title, String message)
        {
            TrayIcon?.Dispatcher?.Invoke(() =>
                {
                    TrayIcon.ShowBalloonTip(title, message, BalloonIcon.Info);
                });
        }

        /// <summary>
        /// Keeps the splash view model for the progress members and attaches its log view model as
        /// a log target, so log output appears in the window.
        /// </summary>
        protected override Window CreateMainWindow()
        {
            var (window, viewModel) = LauncherGuiCommon.CreateMainWindow();
            SplashScreenViewModel = viewModel;
            Log.AttachTarget(SplashScreenViewModel.LogViewModel);

            // LayoutUpdated fires after every layout pass, so the window is re-centred whenever
            // its layout changes, for example after a resize.
            window.LayoutUpdated += CentreMainWindowToScreen;
            return window;
        }

        protected override System.Threading.Tasks.Task OnMainWindowShown(Window mainWindow)
        {
            MainWindowHandle = new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle;

            // The launcher task is neither awaited nor returned. LongRunning keeps its blocking
            // work off a regular thread-pool worker.
            System.Threading.Tasks.Task.Factory.StartNew(RunLauncher, System.Threading.Tasks.TaskCreationOptions.LongRunning);
            return base.OnMainWindowShown(mainWindow);
        }

        /// <summary>
        /// Tries the full configuration unless forceMinimal is set. Only ConfigurationException
        /// triggers the minimal fallback, and any other exception propagates to the caller.
        /// </summary>
        protected IConfigProvider GetConfigProvider(Boolean forceMinimal = false)
        {
            IToolsConfig toolsConfig = new ToolsConfig();
            if (!forceMinimal)
            {
                try
                {
                    IConfig config = ConfigFactory.CreateConfig(Log, toolsConfig);

                    // The project and branch are resolved from the raw start arguments together
                    // with the registered options.
                    CommandOptions options = new CommandOptions(config, this.GetStartArguments(),
                        this.GetRegisteredOptions(), true);
                    IProject project = options.Project;
                    IBranch branch = options.Branch;

                    return new ConfigProviderMinimal(config, project, branch);
                }
                catch (LORVIVIO.Configuration.ConfigurationException ex)
                {
                    Log.Warning("Falling back to MinimalConfig - Default config loading failed: [" + ex.Message + "]");
                }
            }

            Log.Warning("Loading minimal config - not all data will be accessible.");
            return MinimalConfigUtilities.GetMinimalConfigProvider(this.Log, toolsConfig, this.CommandLineArguments);
        }

        /// <summary>
        /// Virtual so a derived host can supply native arguments differently. Returns an empty
        /// string rather than null.
        /// </summary>
        protected virtual String GetNativeArgs()
        {
            return _nativeArgs ?? String.Empty;
        }

        protected virtual void OnFocusLaunchedApp(Object parameter)
            => Launcher.FocusLaunchedAppMainWindow();

        /// <summary>
        /// Flushes the application log first so the file is complete, then opens it in the log
        /// viewer. Every failure, including a null ConfigProvider, is caught and logged as a
        /// warning.
        /// </summary>
        protected virtual void OnShowLauncherLog(Object parameter = null)
        {
            try
            {
                LogFactory.FlushApplicationLog();
                String logPath = LogFactory.ApplicationLogFilename;

                // We need to convert output log files to UniversalLogFile format
                // before passing to UniversalLogViewer
                if (ConfigProvider.Config.Project?.Name == "gta5")
                {
                    // A .plog file is converted and saved beside the original with the extension
                    // swapped. For example, "logs\launcher.plog" becomes "logs\launcher.ulog".
                    if (logPath.EndsWith(".plog", StringComparison.OrdinalIgnoreCase))
                    {
                        LORVIVIO.Base.Logging.Model.LogFile logFile = LORVIVIO.Base.Logging.Model.LogFile.Load(logPath);
                        String logConvertedPath = Path.Combine(Path.GetDirectoryName(logPath),
                            Path.GetFileNameWithoutExtension(logPath) + ".ulog");
                        logFile.Save(logConvertedPath);
                        logPath = logConvertedPath;
                    }
                }

                String viewerPath = Path.Combine(
                    ConfigProvider.Config.CurrentToolsBranch.ToolsBinDirectory, @"UniversalLogViewer", @"UniversalLogViewer.exe");

                // When the viewer's folder is known, shell execute is turned off and the working
                // directory is set to that folder.
                Process process = new Process() { StartInfo = { FileName = viewerPath } };
                string viewerDir = Path.GetDirectoryName(viewerPath);
                if (viewerDir != null)
                {
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WorkingDirectory = viewerDir;
                }
                // The log path is wrapped in quotes so that a path containing spaces reaches the
                // viewer as a single argument.
                process.StartInfo.Arguments = "\"" + logPath + "\"";
                process.Start();
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to display log in log viewer: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Handles the window's LayoutUpdated event and is also passed to the launch-complete
        /// helper. Does nothing when there is no main window.
        /// </summary>
        private void CentreMainWindowToScreen(Object sender, EventArgs eventArgs)
        {
            Window mainWindow = MainWindow;
            if (mainWindow == null)
            {
                return;
            }
            
            mainWindow.CenterToPrimaryScreen();
        }
    }

} // LORVIVIO.TechArt.Launcher.UI namespace
