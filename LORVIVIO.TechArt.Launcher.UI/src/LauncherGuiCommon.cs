/*
 * Static helpers shared by the launcher's WPF host. They hold the option names and their help
 * specs, split a pass-through argument block off the command line, build the borderless splash
 * window with its view model, and show modal dialogs on a given UI dispatcher. The host uses the
 * option list and settings at startup and the window factory when its window is created. During a
 * launch it calls the dev-options, splash-population and launch-complete helpers. Cancel and
 * options requests travel as flags on the shared SplashScreenViewModel, and ProcessCancellation
 * turns those flags into exceptions that unwind the launch run. The dialog helpers skip the dialog
 * entirely when the dispatcher passed in is null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Editor;
using IConfigProvider = LORVIVIO.Configuration.IConfigProvider;
using LORVIVIO.Editor.Controls.Settings;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Launcher.Exceptions;
using LORVIVIO.TechArt.UI.ViewModels;
using LORVIVIO.TechArt.UI.Views;
using LORVIVIO.TechArt.Utilities;
using LORVIVIO.TechArt.Launcher.UI.ViewModel;
using LORVIVIO.TechArt.Launcher.UI.Windows;
using LORVIVIO.TechArt.UI.Extensions;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.TechArt.Launcher.UI
{
    /// <summary>
    /// Shared helpers for the launcher user interface.
    /// </summary>
    internal static class LauncherGuiCommon
    {
        #region Constants

        /// <summary>
        /// Option names as registered with the command-line parser and looked up by the host's
        /// CommandOption properties; the names carry no prefix such as "--".
        /// </summary>
        public const string OPTION_AUTOMATION = "automation";
        public const string OPTION_BUILD_VALIDATION = "build_validation";
        public const string OPTION_CONFIG_FILE_PATH = "config_file";
        public const string OPTION_DEV = "dev";
        public const string OPTION_HEADLESS = "headless";
        public const string OPTION_KEEP_VISIBLE = "keep_visible";
        public const string OPTION_MAJOR_BUILD = "major_build";
        public const string OPTION_MINOR_BUILD = "minor_build";
        public const string OPTION_NATIVE_ARGS = "native_args";
        public const string OPTION_NO_AUTO_AFFINITY = "no_auto_affinity";
        public const string OPTION_NO_PERFORCE = "no_perforce";
        public const string OPTION_NO_RPC = "no_rpc";
        public const string OPTION_PROFILE = "profile";
        public const string OPTION_RDP_HANDLING = "rdp_mode";
        public const string OPTION_USE_LOCAL_LICENCE = "use_local_licence";

        #endregion Constants

        #region Internal Helper methods
        /// <summary>
        /// Turns the splash view model's request flags into exceptions, so a launch running on a
        /// worker task unwinds at whatever point it checks. Cancel is tested first, so when both
        /// flags are set the cancel exception is thrown and the options flag is left as it was.
        /// </summary>
        internal static void ProcessCancellation(SplashScreenViewModel splashScreenViewModel)
        {
            if (splashScreenViewModel.CancelRequested)
            {
                throw new LaunchCancelledException("User requested to cancel launch.");
            }
            if (splashScreenViewModel.OptionsRequested)
            {
                throw new LaunchOptionsRequestedException("User requested launch options dialog.");
            }
        }

        /// <summary>
        /// Add launcher specific command line option specifications for our base launcher.
        /// </summary>
        internal static List<(string name, LongOption.ArgType argType, string description)> GetCommandLineOptions()
        {
            // Each tuple holds the name, whether the option takes a value (None for flags,
            // Required for options with a value) and the help text. The host's constructor
            // registers them in this order.
            return new List<(string name, LongOption.ArgType argType, string description)>()
            {
                (OPTION_DEV, LongOption.ArgType.None, "Boot in development mode - show the selection dialog box."),
                (OPTION_CONFIG_FILE_PATH, LongOption.ArgType.Required, "Configuration file override."),
                (OPTION_BUILD_VALIDATION, LongOption.ArgType.Required, "Level of build validation that should be run. The value can be either \"none\", \"quick\" or \"full\". Default is \"quick\"."),
                (OPTION_MAJOR_BUILD, LongOption.ArgType.Required, "The major build we should boot into."),
                (OPTION_MINOR_BUILD, LongOption.ArgType.Required, "The minor build we should boot into."),
                (OPTION_PROFILE, LongOption.ArgType.Required, "The preset we should boot with."),
                (OPTION_AUTOMATION, LongOption.ArgType.None, "Boot in automation mode - doesn't send crash reports or preform full logging. This keeps compatibility with the native 'batch' option."),
                (OPTION_NATIVE_ARGS, LongOption.ArgType.Required, "Native args that will be passed directly through to the child application."),
                (OPTION_NO_AUTO_AFFINITY, LongOption.ArgType.None, "Disables automatic cpu affinity distribution between running instances."),
                (OPTION_NO_PERFORCE, LongOption.ArgType.None, "Indicates that we should override and skip any interaction with Perforce."),
                (OPTION_NO_RPC, LongOption.ArgType.None, "Indicates that we should disable RPC functionality."),
                (OPTION_KEEP_VISIBLE, LongOption.ArgType.None, "Indicates that we should could keep the launcher window open after the child application has loaded."),
                (OPTION_HEADLESS, LongOption.ArgType.None, "Indicates that the launcher should not expect the launched app to create any GUI windows."),
                (OPTION_RDP_HANDLING, LongOption.ArgType.Required, "Specifies how the launcher should handle sessions run from Remote Desktop. The value can be either \"None\", \"DisconnectSession\" or \"UseSoftwareDriver\"."),
                (OPTION_USE_LOCAL_LICENCE, LongOption.ArgType.None, "Indicates that we should use a local licence and not obtain one from the licence server. Used by outsource who handle licences separately."),
            };
        }

        /// <summary>
        /// Separate native arguments (everything after --native_args) from the launcher arguments.
        /// </summary>
        internal static (string, string[]) SeparateNativeArgs(string[] inputArgs)
        {
            // Matches the switch token alone with any of three prefix styles, e.g.
            // "--native_args", "-native_args" or "/native_args", but not "--native_args=x".
            var foundNativeArgCommand = new Regex(@"^(--|-|/)native_args$", RegexOptions.Compiled);
            var launcherArgs = new List<string>();
            string nativeArgs = null;
            for (int argIndex = 0; argIndex < inputArgs.Length; ++argIndex)
            {
                string arg = inputArgs[argIndex];
                // The token after the switch is taken whole as the native argument string and
                // skipped. Example: ["-dev", "--native_args", "-foo -bar", "-profile", "x"] gives
                // ("-foo -bar", ["-dev", "-profile", "x"]). A switch in last position has no
                // value, so it is kept among the launcher args. If the switch appears twice, the
                // later value replaces the earlier one.
                if (foundNativeArgCommand.IsMatch(arg) && argIndex < (inputArgs.Length - 1))
                {
                    nativeArgs = inputArgs[argIndex + 1];
                    ++argIndex;
                }
                else
                {
                    launcherArgs.Add(arg);
                }
            }
            // nativeArgs stays null when no switch with a value was found; the host maps null to
            // an empty string in GetNativeArgs.
            return (nativeArgs, launcherArgs.ToArray());
        }

        /// <summary>
        /// Shows a modal two-button box in which one button carries the timeout. continueOnTimeout
        /// picks which button gets the timer and default focus, and it is also the result returned
        /// when the dispatcher is null. Button id 0 means continue and 1 means cancel, so the
        /// result is true only when the box returns 0.
        /// </summary>
        internal static bool ShowConfirmContinueDialogTimed(Dispatcher dispatcher, string message, string caption, TimeSpan timeoutDuration, bool continueOnTimeout = false, string continueButtonText = "Continue", string cancelButtonText = "Cancel")
        {
            bool shouldContinue = continueOnTimeout;
            // Invoke blocks until the box closes, so shouldContinue is written before it is read
            // on return.
            dispatcher?.Invoke(delegate ()
            {
                RsMessageBox messageBox = new RsMessageBox(Application.Current.MainWindow);
                messageBox.SetIconToExclamation();
                messageBox.Caption = caption;
                messageBox.Text = message;
                if (continueOnTimeout)
                {
                    messageBox.AddTimedButton(continueButtonText, 0, isCancelButton: false, isDefaultButton: true, timeoutDuration);
                    messageBox.AddButton(cancelButtonText, 1, isCancelButton: true, isDefaultButton: false);
                }
                else
                {
                    messageBox.AddTimedButton(cancelButtonText, 1, isCancelButton: true, isDefaultButton: true, timeoutDuration);
                    messageBox.AddButton(continueButtonText, 0, isCancelButton: false, isDefaultButton: false);
                }

                long result = messageBox.ShowMessageBox();
                shouldContinue = (result == 0);
            });
            return shouldContinue;
        }

        /// <summary>
        /// The returned view model doubles as the report info the caller reads. It holds whatever
        /// the user set in the modal window, or just the initial values if the dispatcher is null.
        /// </summary>
        internal static IEmailReportInfo ShowEmailReportDialog(Dispatcher dispatcher, string heading, string title, string message, IEnumerable<string> filePaths)
        {
            var reportViewModel = new ReportViewModel() { Heading = heading, Title = title, Message = message };
            reportViewModel.FilePaths.AddRange(filePaths);
            dispatcher?.Invoke(delegate ()
            {
                Window report = new ReportWindow(reportViewModel);
                report.Owner = Application.Current.MainWindow;
                report.ShowDialog();
            });
            return reportViewModel;
        }

        /// <summary>
        /// Builds a borderless, fixed-size window that sizes itself to its content and binds it to
        /// a new view model. Both are returned because the caller keeps the view model for progress
        /// updates and cancel flags.
        /// </summary>
        internal static (RsWindow, SplashScreenViewModel) CreateMainWindow()
        {
            RsWindow mainWindow = new RsWindow();

            SplashScreenView view = new SplashScreenView();
            SplashScreenViewModel viewModel = new SplashScreenViewModel();
            viewModel.LogViewModel.AutoScroll = true;

            mainWindow.Content = view;
            mainWindow.DataContext = viewModel;
            mainWindow.ResizeMode = ResizeMode.NoResize;
            mainWindow.WindowStyle = WindowStyle.None;
            mainWindow.SizeToContent = SizeToContent.WidthAndHeight;

            return (mainWindow, viewModel);
        }

        /// <summary>
        /// Registers each persisted launcher setting with its default before the dev options dialog
        /// loads or saves them. The defaults are: launcher not kept visible, version control on,
        /// and empty native args, build ids and profile id.
        /// </summary>
        internal static void RegisterSettings(ISettingsStore settingsStore)
        {
            settingsStore.RegisterSetting(SettingKeys.KeepLauncherVisible, false);
            settingsStore.RegisterSetting(SettingKeys.NativeArguments, String.Empty);
            settingsStore.RegisterSetting(SettingKeys.PerforceEnabled, true);
            settingsStore.RegisterSetting(SettingKeys.SelectedBuildMajorId, String.Empty);
            settingsStore.RegisterSetting(SettingKeys.SelectedBuildMinorId, String.Empty);
            settingsStore.RegisterSetting(SettingKeys.SelectedProfileId, String.Empty);
        }

        /// <summary>
        /// Hides the splash, runs the profile/build selection dialog modally, then either raises
        /// the cancel flag or copies the choices into launcherParameters in place and saves them.
        /// It creates windows, so it must run on the UI thread; the host invokes it through its
        /// dispatcher.
        /// </summary>
        internal static void ShowDevOptionsDialog(Window owner, ILauncher launcher, Configuration launcherConfig, LauncherParameters launcherParameters, SplashScreenViewModel splashScreenViewModel, ISettingsStore settingsStore)
        {
            Application.Current.MainWindow?.Hide();
            ProfileBuildSelectionViewModel vm = new ProfileBuildSelectionViewModel
            {
                Name = launcher.AppFriendlyName,
                Configuration = launcherConfig
            };
            vm.LoadSettings(settingsStore);
            ProfileBuildSelectionWindow window = new ProfileBuildSelectionWindow
            {
                Owner = owner,
                DataContext = vm
            };
            window.ShowDialog();
            if (vm.StartupCancelled == true)
            {
                // ProcessCancellation later turns this flag into a LaunchCancelledException.
                splashScreenViewModel.CancelRequested = true;
                return;
            }
            else
            {
                launcherParameters.ProfileIdOverride = vm.SelectedProfile.Id;
                launcherParameters.BuildMajorIdOverride = vm.SelectedBuildMajor.Id;
                launcherParameters.BuildMinorIdOverride = vm.SelectedBuildMinor.Id;
                launcherParameters.PerforceEnabled = vm.PerforceEnabled;
                launcherParameters.KeepVisible = vm.KeepLauncherVisible;
                launcherParameters.NativeCommandLineArguments = vm.NativeArguments;
                // Validation is only ever raised to Full here. When the box is unchecked, the mode
                // already in launcherParameters stays, which is Quick unless the command line said
                // otherwise.
                if (vm.FullBuildValidation)
                {
                    launcherParameters.BuildValidationMode = BuildValidationMode.Full;
                }

                // Stores the chosen values as the defaults for the next dev-mode run.
                vm.UpdateSettings(settingsStore);
            }
            Application.Current.MainWindow?.Show();
        }

        /// <summary>
        /// Fills the splash titles from the launcher and the active configuration. configProvider
        /// may be null, in which case the project line is left unset.
        /// </summary>
        internal static void PopulateSplashScreen(ILauncher launcher, Configuration launcherConfig, SplashScreenViewModel splashScreenViewModel, IConfigProvider configProvider)
        {
            splashScreenViewModel.ApplicationDeveloper = launcher.AppDeveloperFriendlyName;
            splashScreenViewModel.ApplicationTitle = launcher.AppFriendlyName;
            string projectName = configProvider?.Project.FriendlyName;
            // DLC project names are prefixed with their core project's name, e.g. core "Main" and
            // DLC "Pack" give "Main - Pack".
            if (configProvider?.Project is IProjectDLC dlcProject)
            {
                projectName = $"{dlcProject.CoreProject.FriendlyName} - {projectName}";
            }
            splashScreenViewModel.ApplicationMajorVersionTitle = launcherConfig.ActiveBuildMajor.Id;
            splashScreenViewModel.ApplicationMinorVersionTitle = launcherConfig.ActiveBuildMinor.FriendlyName;
            splashScreenViewModel.ApplicationProfileTitle = launcherConfig.ActiveProfile.Id;
            if (configProvider != null)
            {
                // Appends the tools branch, giving e.g. "Main - Pack - Dev".
                splashScreenViewModel.ProjectName = $"{projectName} - {configProvider.Config.CurrentToolsBranch.FriendlyName}";
            }
        }

        /// <summary>
        /// Runs once the launched app is up. The log is flushed first so the file is complete on
        /// either path. With keep-visible, the splash becomes a resizable log viewer with full
        /// progress; otherwise cancelling is disabled and the window is hidden.
        /// </summary>
        internal static void OnLauncherLaunchComplete(Dispatcher dispatcher, ILog log, SplashScreenViewModel splashScreenViewModel, EventHandler layoutUpdatedCallback, LauncherParameters launcherParameters)
        {
            LogFactory.FlushApplicationLog();

            if (launcherParameters.KeepVisible)
            {
                log.Message($"Keeping launcher window visible.");
                splashScreenViewModel.ProgressValue = 100;
                splashScreenViewModel.ProgressIndeterminate = false;
                splashScreenViewModel.ProgressMessage = String.Empty;

                dispatcher?.Invoke(delegate ()
                {
                    Window mainWindow = Application.Current.MainWindow;
                    if (mainWindow == null)
                    {
                        return;
                    }

                    mainWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
                    mainWindow.SizeToContent = SizeToContent.Manual;
                    // Unhooks the re-centring handler so that user resizing is not undone on every
                    // layout pass. The star height then lets the log panel fill the space freed
                    // up.
                    mainWindow.LayoutUpdated -= layoutUpdatedCallback;
                    splashScreenViewModel.LogViewHeight = new GridLength(1.0, GridUnitType.Star);
                });
            }
            else
            {
                splashScreenViewModel.CanCancel = false;
                dispatcher.Invoke(delegate() { Application.Current.MainWindow?.Hide(); });
            }
        }
        #endregion Internal Helper methods
    }
}
