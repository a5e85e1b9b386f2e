/*
 * Hosts a launcher inside a WPF application and acts as the launcher's user-interface service for
 * progress, dialogs and tray-icon items. It registers the shared command-line options and
 * settings, then turns the parsed options into LauncherParameters. CreateMainWindow builds the
 * splash window, and its Loaded event starts RunLauncher on a worker task; launch code therefore
 * calls back into this class off the UI thread, and every dialog is marshalled through a
 * dispatcher. Launch events fill the splash and the tray tooltip, while a
 * LaunchOptionsRequestedException reruns the launch with the dev options dialog shown. When the
 * run ends the application shuts down, marking the log for display after a failure.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Application = LORVIVIO.TechArt.UI.Application;
using LORVIVIO.Base.Logging;
using LORVIVIO.TechArt.Launcher.Exceptions;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Controls.Commands;
using LORVIVIO.Editor.Controls.Settings;
using LORVIVIO.TechArt.Launcher.UI.Windows;
using LORVIVIO.TechArt.UI.ViewModels;
using LORVIVIO.TechArt.UI.Views;
using LORVIVIO.Configuration;
using System.Windows.Threading;
using LORVIVIO.TechArt.UI;
using System.Windows.Interop;
using System.Collections.Generic;
using LORVIVIO.TechArt.Utilities;
using LORVIVIO.TechArt.Launcher;
using LORVIVIO.TechArt.UI.Extensions;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;

namespace LORVIVIO.TechArt.Launcher.UI
{
    /// <summary>
    /// Application host class for the Launcher.
    /// </summary>
    public abstract class LauncherHostApplication : Application, ILauncherUserInterfaceService
    {
        #region Properties

        public override String AuthorEmailAddress
        {
            get { return "launcher.author@mail.example"; }
        }

        public override ApplicationExecutionMode ExecutionMode
        {
            get { return ApplicationExecutionMode.GUIMultiWindow; }
        }

        protected bool CommandOptionAutomationMode
        {
            get { return CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_AUTOMATION); }
        }

        protected bool CommandOptionDevelopmentMode
        {
            get { return CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_DEV); }
        }

        protected bool ShowDevOptions { get; set; }

        protected bool CommandOptionKeepVisible
        {
            get { return CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_KEEP_VISIBLE); }
        }

        /// <summary>
        /// Ids are lower-cased, so "Release" and "release" select the same build. An absent option
        /// gives an empty string rather than null; the minor build and profile ids below follow the
        /// same rule.
        /// </summary>
        protected string CommandOptionMajorBuildId
        {
            get
            {
                if (CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_MAJOR_BUILD))
                {
                    return CommandOptions[LauncherGuiCommon.OPTION_MAJOR_BUILD].ToString().ToLower();
                }
                return String.Empty;
            }
        }

        protected string CommandOptionMinorBuildId
        {
            get
            {
                if (CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_MINOR_BUILD))
                {
                    return CommandOptions[LauncherGuiCommon.OPTION_MINOR_BUILD].ToString().ToLower();
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Defaults to Quick. Parsing ignores case, so "FULL" gives Full. A value that fails to
        /// parse, or a numeric string that matches no defined member, also falls back to Quick.
        /// </summary>
        protected BuildValidationMode CommandOptionBuildValidationMode
        {
            get
            {
                BuildValidationMode validationMode = BuildValidationMode.Quick;
                if (CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_BUILD_VALIDATION))
                {
                    if (Enum.TryParse(CommandOptions[LauncherGuiCommon.OPTION_BUILD_VALIDATION].ToString(), true, out BuildValidationMode parsed) && Enum.IsDefined(typeof(BuildValidationMode), parsed))
                    {
                        validationMode = parsed;
                    }
                }
                return validationMode;
            }
        }

        /// <summary>
        /// Null when the option is absent or its value is invalid; otherwise the value is parsed
        /// case-insensitively, as for the validation mode.
        /// </summary>
        protected RDPSessionHandlingMode? CommandOptionRdpSessionHandlingMode
        {
            get
            {
                RDPSessionHandlingMode? rdpHandlingMode = null;
                if (CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_RDP_HANDLING))
                {
                    if (Enum.TryParse(CommandOptions[LauncherGuiCommon.OPTION_RDP_HANDLING].ToString(), true, out RDPSessionHandlingMode parsed) && Enum.IsDefined(typeof(RDPSessionHandlingMode), parsed))
                    {
                        rdpHandlingMode = parsed;
                    }
                }
                return rdpHandlingMode;
            }
        }

        protected virtual bool CommandOptionNoAutoCpuAffinity
        {
            get { return CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_NO_AUTO_AFFINITY); }
        }

        protected bool CommandOptionNoPerforce
        {
            get { return CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_NO_PERFORCE); }
        }

        protected bool CommandOptionNoRpc
        {
            get { return CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_NO_RPC); }
        }

        protected string CommandOptionProfileId
        {
            get
            {
                if (CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_PROFILE))
                {
                    return CommandOptions[LauncherGuiCommon.OPTION_PROFILE].ToString().ToLower();
                }
                return String.Empty;
            }
        }

        protected bool CommandOptionUseLocalLicence
        {
            get { return CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_USE_LOCAL_LICENCE); }
        }

        protected ILauncher Launcher { get; }

        protected string LogFilePath => LogFactory.ApplicationLogFilename;

        /// <summary>
        /// Zero until the window's Loaded event captures the native handle.
        /// </summary>
        protected IntPtr MainWindowHandle { get; private set; }

        /// <summary>
        /// Set by CreateMainWindow and null before then, which the progress setters below guard
        /// against.
        /// </summary>
        protected SplashScreenViewModel SplashScreenViewModel { get; private set; }

        private bool CommandOptionHeadless
        {
            get { return CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_HEADLESS); }
        }

        /// <summary>
        /// Holds the value split off in InitialiseCommandOptions; null if no native_args switch
        /// came with a value.
        /// </summary>
        private string _nativeArgs;

        protected override bool EnableTrayIcon { get; } = true;
        #endregion //Properties

        #region Constructor(s)
        /// <summary>
        /// Registers every shared option so the parser knows whether each takes a value. It also
        /// makes closing the main window end the app and registers setting defaults before any
        /// dialog reads them.
        /// </summary>
        public LauncherHostApplication(ILauncher launcher) : base()
        {
            Launcher = launcher;

            foreach (var (name, argType, description) in LauncherGuiCommon.GetCommandLineOptions())
            {
                RegisterCommandlineArg(name, argType, description);
            }

            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            LauncherGuiCommon.RegisterSettings(SettingsStore);
        }
        #endregion // Constructor(s)

        /// <summary>
        /// Answers ILauncherUserInterfaceService lookups with this host itself; every other type is
        /// left to the base class.
        /// </summary>
        public override Object GetService(Type serviceType)
        {
            if (serviceType == typeof(ILauncherUserInterfaceService))
            {
                return this;
            }

            return base.GetService(serviceType);
        }

        /// <summary>
        /// Builds and adds the item on the tray icon's own dispatcher thread. It does nothing when
        /// there is no tray icon.
        /// </summary>
        public void AddTrayIconMenuItem(String label, Action<Object> actionMethod)
        {
            TrayIcon?.Dispatcher?.Invoke(delegate ()
            {
                MenuItem menuItem = TrayIcon.MakeMenuItem(label, actionMethod);
                TrayIcon.AddMenuItems(new Control[] { menuItem });
            });
        }

        public bool ShowConfirmContinueDialogTimed(string message, string title, TimeSpan timeout, bool preselectCancel = true, string okText = "Continue", string cancelText = "Cancel")
        {
            // preselectCancel is inverted into continueOnTimeout. With the default true, the
            // Cancel button carries the timeout and is the default, and the method returns false
            // unless the user clicks Continue.
            return LauncherGuiCommon.ShowConfirmContinueDialogTimed(Dispatcher, message, title, timeout, !preselectCancel, okText, cancelText);
        }

        /// <summary>
        /// Builds parameters from the command line alone. Version control is disabled by the global
        /// tools setting or by the no_perforce switch, and the global setting is checked first.
        /// Each case logs its own warning.
        /// </summary>
        public virtual LauncherParameters CreateLauncherParameters()
        {
            bool perforceEnabled = true;
            if (!ConfigProvider.Config.VersionControlEnabled)
            {
                Log.Warning($"Perforce disabled through global tools setting. This may cause inconsistent behaviour or the launch may fail all together.");
                perforceEnabled = false;
            }
            else if (CommandOptionNoPerforce)
            {
                Log.Warning($"Perforce disabled through command line option. This should only be used during testing as you might get inconsistent behaviour or the launch may fail all together.");
                perforceEnabled = false;
            }

            string configFilePath = null;
            if (CommandOptions.ContainsOption(LauncherGuiCommon.OPTION_CONFIG_FILE_PATH))
            {
                configFilePath = CommandOptions[LauncherGuiCommon.OPTION_CONFIG_FILE_PATH].ToString();
            }

            // Negated switches become enabled flags: with no_rpc absent, RpcEnabled is true, and
            // headless turns off waiting for a window. Tokens left after option parsing are passed
            // on as TrailingArguments.
            return new LauncherParameters(Log, this)
            {
                AutoCpuAffinityEnabled = !CommandOptionNoAutoCpuAffinity,
                AutomationMode = CommandOptionAutomationMode,
                KeepVisible = CommandOptionKeepVisible,
                PerforceEnabled = perforceEnabled,
                NativeCommandLineArguments = GetNativeArgs(),
                ProfileIdOverride = CommandOptionProfileId,
                BuildMajorIdOverride = CommandOptionMajorBuildId,
                BuildMinorIdOverride = CommandOptionMinorBuildId,
                BuildValidationMode = CommandOptionBuildValidationMode,
                ConfigurationFilePathOverride = configFilePath,
                RpcEnabled = !CommandOptionNoRpc,
                RdpSessionHandling = CommandOptionRdpSessionHandlingMode,
                UseLocalLicence = CommandOptionUseLocalLicence,
                WaitForWindow = !CommandOptionHeadless,
                TrailingArguments = CommandOptions.TrailingArguments
            };
        }

        public IEmailReportInfo ShowEmailReportDialog(string heading, string title, string message, IEnumerable<string> filePaths)
        {
            return LauncherGuiCommon.ShowEmailReportDialog(Dispatcher, heading, title, message, filePaths);
        }

        /// <summary>
        /// Shows the dialog only when a request is pending, then clears the request so the next run
        /// skips it. It returns the same parameters object, changed in place by the dialog.
        /// </summary>
        public LauncherParameters ShowDevOptionsDialog(Configuration launcherConfig, LauncherParameters launcherParameters)
        {
            if (ShowDevOptions)
            {
                Dispatcher?.Invoke(delegate ()
                {
                    LauncherGuiCommon.ShowDevOptionsDialog(MainWindow, Launcher, launcherConfig, launcherParameters, SplashScreenViewModel, SettingsStore);
                });
                ShowDevOptions = false;
                // Throws LaunchCancelledException if the user cancelled the dialog, which ends the
                // launch run.
                ProcessCancellation();
            }
            return launcherParameters;
        }

        public void OnLauncherConfigurationComplete(Object sender, Configuration launcherConfig)
        {
            // Handles ConfigurationCompleted. The splash is filled first; then, on the tray
            // thread, it sets a tooltip such as "App - 12 3 [debug] - Main - Pack [dev]" and adds
            // focus and log items, with a double-click focusing the launched app.
            LauncherGuiCommon.PopulateSplashScreen(Launcher, launcherConfig, SplashScreenViewModel, ConfigProvider);

            TrayIcon?.Dispatcher?.Invoke(delegate ()
            {
                string projectName = ConfigProvider.Project.FriendlyName;
                if (ConfigProvider.Project is IProjectDLC dlcProject)
                {
                    projectName = $"{dlcProject.CoreProject.FriendlyName} - {projectName}";
                }
                TrayIcon.ToolTipText = $"{Launcher.AppFriendlyName} - {launcherConfig.ActiveBuildMajor.Id} {launcherConfig.ActiveBuildMinor.Id} [{launcherConfig.ActiveProfile.Id}] - {projectName} [{ConfigProvider.Branch.Name}]";
                RsMenuItem focusMenuItem = TrayIcon.MakeMenuItem($"Show {Launcher.AppFriendlyName} Window", OnFocusLaunchedApp);
                RsMenuItem showLauncherLogMenuItem = TrayIcon.MakeMenuItem("Show Launcher Log", OnShowLauncherLog);
                TrayIcon.AddMenuItems(new Control[] { focusMenuItem, new Separator(), showLauncherLogMenuItem });
                TrayIcon.DoubleClickCommand = focusMenuItem.Command;
            });
        }

        public void OnLauncherLaunchComplete(Object sender, LauncherParameters launcherParameters)
        {
            // Passes CentreMainWindowToScreen so the keep-visible path can unhook it from
            // LayoutUpdated.
            LauncherGuiCommon.OnLauncherLaunchComplete(Dispatcher, Log, SplashScreenViewModel, CentreMainWindowToScreen, launcherParameters);
        }

        public void ProcessCancellation()
        {
            LauncherGuiCommon.ProcessCancellation(SplashScreenViewModel);
        }

        /// <summary>
        /// Runs on the worker task started when the window loads. Event handlers are attached once,
        /// before the loop, so retries do not attach them again. An options request resets the
        /// splash flags, queues the dev dialog for the next Run and retries with the same
        /// parameters object. Any other exception propagates out of this method.
        /// </summary>
        public virtual void RunLauncher()
        {
            ShowDevOptions = CommandOptionDevelopmentMode;
            Launcher.ConfigurationCompleted += OnLauncherConfigurationComplete;
            Launcher.LaunchCompleted += OnLauncherLaunchComplete;
            LauncherParameters launcherParameters = CreateLauncherParameters();

            LaunchResult launchResult = LaunchResult.Failure;
            while (true)
            {
                try
                {
                    launchResult = Launcher.Run(launcherParameters);
                }
                catch (LaunchOptionsRequestedException)
                {
                    if (EnableTrayIcon)
                    {
                        // The old icon is disposed on its own dispatcher and the new one is
                        // created on the application dispatcher. The next configuration pass adds
                        // its menu items to the new icon.
                        TrayIcon?.Dispatcher.Invoke(() => TrayIcon.Dispose());
                        Dispatcher.Invoke(() => TrayIcon = new TrayIcon());
                    }

                    SplashScreenViewModel.OptionsRequested = false;
                    SplashScreenViewModel.CanCancel = true;
                    ShowDevOptions = true;
                    continue;
                }
                break;
            }

            // Requests the log on shutdown only after a failed launch; HandleOnExiting cancels the
            // request in automation mode.
            if (launchResult == LaunchResult.Failure)
            {
                ShowLogOnShutdown = true;
            }
            Shutdown();
        }

        /// <summary>
        /// Does nothing until CreateMainWindow has set the view model.
        /// </summary>
        public void SetProgressIndeterminate(bool newState)
        {
            if (SplashScreenViewModel == null)
            {
                return;
            }
            SplashScreenViewModel.ProgressIndeterminate = newState;
        }

        public void SetProgressMessage(String progressMessage)
        {
            // Trailing dots are stripped, so "Syncing files..." shows as "Syncing files".
            SplashScreenViewModel.ProgressMessage = progressMessage.TrimEnd('.');
        }

        public void SetProgressPercentage(Double progressPercentage)
        {
            if (SplashScreenViewModel == null) return;
            // Any reported value first switches the bar out of indeterminate mode. The scale runs
            // to 100, as the keep-visible path sets 100 when done.
            if (SplashScreenViewModel.ProgressIndeterminate)
                SplashScreenViewModel.ProgressIndeterminate = false;
            SplashScreenViewModel.ProgressValue = progressPercentage;
        }

        public void ShowBalloonTip(String title, String message)
        {
            TrayIcon?.Dispatcher.Invoke(() => TrayIcon?.ShowBalloonTip(title, message, BalloonIcon.Info));
        }

        /// <summary>
        /// Builds the splash window and routes log output to its log panel. It then adds Loaded
        /// handlers in this order: centring, capturing the native handle, and starting RunLauncher
        /// on a pool thread. Because handlers run in the order they are added, the handle is set
        /// before the launch task starts.
        /// </summary>
        protected override Window CreateMainWindow()
        {
            var (mainWindow, viewModel) = LauncherGuiCommon.CreateMainWindow();
            SplashScreenViewModel = viewModel;
            Log.AttachTarget(SplashScreenViewModel.LogViewModel);

            // LayoutUpdated re-centres the window as its content-sized layout grows; the
            // keep-visible path removes this handler once the launch is complete.
            mainWindow.LayoutUpdated += CentreMainWindowToScreen;
            mainWindow.Loaded += CentreMainWindowToScreen;
            mainWindow.Loaded += (object s, RoutedEventArgs e) =>
            {
                MainWindowHandle = new WindowInteropHelper(MainWindow).Handle;
            };
            mainWindow.Loaded += (object s, RoutedEventArgs e) =>
            {
                Task.Run(() =>
                {
                    RunLauncher();
                });
            };

            return mainWindow;
        }

        protected override void HandleOnExiting(string persistentDirectory)
        {
            // Automation runs never show the log on exit, even after a failed launch.
            if (CommandOptionAutomationMode)
            {
                ShowLogOnShutdown = false;
            }

            base.HandleOnExiting(persistentDirectory);
        }

        protected override CommandOptions InitialiseCommandOptions(string[] arguments)
        {
            // The native argument block is removed before parsing, so tokens inside it are not
            // read as launcher options.
            var (nativeArgs, launcherArgs) = LauncherGuiCommon.SeparateNativeArgs(arguments);
            _nativeArgs = nativeArgs;
            return base.InitialiseCommandOptions(launcherArgs);
        }

        protected virtual string GetNativeArgs()
        {
            return _nativeArgs ?? String.Empty;
        }

        protected virtual void OnFocusLaunchedApp(Object parameter)
        {
            Launcher.FocusLaunchedAppMainWindow();
        }

        protected virtual void OnShowLauncherLog(Object parameter)
        {
            // Flushes first so the viewer opens a log file that includes the latest entries.
            LogFactory.FlushApplicationLog();
            LoggingUtilities.ShowInUniversalLogViewer(CommandOptions.Config, new string[] { LogFilePath });
        }

        /// <summary>
        /// Shared handler for Loaded and LayoutUpdated; it returns without doing anything while
        /// there is no main window.
        /// </summary>
        private void CentreMainWindowToScreen(object sender, EventArgs eventArgs)
        {
            var mainWindow = MainWindow;
            if (mainWindow == null)
            {
                return;
            }
            mainWindow.CenterToPrimaryScreen();
        }
    }
} // LORVIVIO.TechArt.Launcher.UI namespace
