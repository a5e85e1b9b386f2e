using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Editor.Controls.Settings;
using LORVIVIO.Editor.Controls.Settings.View;
using LORVIVIO.Editor.Controls.Settings.ViewModel;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides the parts shared by the desktop application bases: start-up with the
    /// single-instance rule of its <see cref="ApplicationMode"/>, the main window, the theme,
    /// the settings store, services and an orderly exit.
    /// </summary>
    public abstract class RsApplicationBase : Application,
        IServiceProvider,
        ITypedServiceProvider,
        IApplicationInfoProvider,
        IEmailRecipientProvider,
        IManagedApplication,
        IRsUserInterfaceApplication
    {
        #region Fields
        /// <summary>
        /// The mutex that marks the running instance in the single instance modes.
        /// </summary>
        private Mutex _instanceMutex;

        /// <summary>
        /// The settings store; created on first use.
        /// </summary>
        private SingleFileSettingsStore _settingsStore;

        /// <summary>
        /// The arguments the application was started with.
        /// </summary>
        private string[] _startArguments = new string[0];

        /// <summary>
        /// The command line options registered by the derived class.
        /// </summary>
        private readonly List<LongOption> _registeredOptions = new List<LongOption>();
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsApplicationBase"/> class.
        /// </summary>
        protected RsApplicationBase()
        {
            this.Log = LogFactory.ApplicationLog;
            this.ApplicationSessionGuid = Guid.NewGuid();
            this.CurrentTheme = RsApplicationThemeEngine.ReadThemeFromSettingsFile(
                GetEditorSettingsPath(false), ApplicationTheme.Light);
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the themes the application can be shown in.
        /// </summary>
        public static IEnumerable<ApplicationTheme> AvailableThemes
        {
            get { return Enum.GetValues(typeof(ApplicationTheme)).Cast<ApplicationTheme>(); }
        }

        /// <summary>
        /// Gets a value indicating whether the user may change the size of the tool bar icons.
        /// </summary>
        public virtual bool AllowToolBarIconResize
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the id of this run of the application.
        /// </summary>
        public Guid ApplicationSessionGuid { get; }

        /// <summary>
        /// Gets the email address of the application's author; faults are reported to it.
        /// </summary>
        public virtual string AuthorEmailAddress
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Gets the addresses copied on fault reports, separated by semicolons.
        /// </summary>
        public virtual string CCMailRecipients
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Gets a value indicating whether the start-up work has finished.
        /// </summary>
        public bool ApplicationInitialised { get; private set; }

        /// <summary>
        /// Gets the parsed command line and the tools configuration it names; null until the
        /// start arguments are set, and for an application that reads no tools configuration.
        /// </summary>
        public LORVIVIO.Configuration.CommandOptions CommandOptions { get; protected set; }

        /// <summary>
        /// Gets the theme the application is shown in.
        /// </summary>
        public ApplicationTheme CurrentTheme { get; private set; }

        /// <summary>
        /// Gets the size in pixels of the tool bar icons until the user picks another.
        /// </summary>
        public virtual int DefaultToolBarIconSize
        {
            get { return (int)ToolBarIconSize.Small; }
        }

        /// <summary>
        /// Gets a value indicating whether the application is shutting down.
        /// </summary>
        public bool Exiting { get; private set; }

        /// <summary>
        /// Gets the application log.
        /// </summary>
        public IUniversalLog Log { get; }

        /// <summary>
        /// Gets how many instances of the application may run at once.
        /// </summary>
        public ApplicationMode Mode { get; private set; }

        /// <summary>
        /// Gets the name of the mutex that marks the running instance; in
        /// <see cref="ApplicationMode.SingleInstancePerProject"/> mode it names the project too.
        /// </summary>
        public virtual string MutexName
        {
            get
            {
                string name = "Local\\" + this.UniqueName;
                string project = this.CommandOptions?.Project?.Name;
                if (this.Mode == ApplicationMode.SingleInstancePerProject && !String.IsNullOrEmpty(project))
                {
                    name += "." + project;
                }

                return name;
            }
        }

        /// <summary>
        /// Gets the name of the product, from the entry assembly.
        /// </summary>
        public virtual string ProductName
        {
            get { return this.EntryAssembly.GetName().Name; }
        }

        /// <summary>
        /// Gets the name that tells this application apart from others.
        /// </summary>
        public virtual string UniqueName
        {
            get { return this.ProductName; }
        }

        /// <summary>
        /// Gets the version of the product, from the entry assembly.
        /// </summary>
        public virtual string Version
        {
            get { return this.EntryAssembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Gets a value indicating whether the window layout is kept between runs.
        /// </summary>
        protected virtual bool MakeLayoutPersistent
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the folder the application keeps its settings and layout in.
        /// </summary>
        protected string PersistentDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LORVIVIO", this.UniqueName);
            }
        }

        /// <summary>
        /// Gets the application's settings store, loaded from the persistent folder.
        /// </summary>
        protected ISettingsStore SettingsStore
        {
            get
            {
                if (this._settingsStore == null)
                {
                    this._settingsStore = new SingleFileSettingsStore(Path.Combine(this.PersistentDirectory, "settings.xml"));
                    this._settingsStore.Load();
                }

                return this._settingsStore;
            }
        }

        /// <summary>
        /// Gets the assembly the process was started from.
        /// </summary>
        private Assembly EntryAssembly
        {
            get { return Assembly.GetEntryAssembly() ?? this.GetType().Assembly; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Gets the path of the settings file shared by all editor applications, which holds
        /// the chosen theme.
        /// </summary>
        /// <param name="createDirectory">
        /// True to create the folder of the file when it is missing.
        /// </param>
        /// <returns>
        /// The path of the editor settings file.
        /// </returns>
        public static string GetEditorSettingsPath(bool createDirectory)
        {
            string directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LORVIVIO", "Editor");
            if (createDirectory)
            {
                Directory.CreateDirectory(directory);
            }

            return Path.Combine(directory, "settings.xml");
        }

        /// <summary>
        /// Starts the specified application in the specified mode.
        /// </summary>
        /// <param name="app">
        /// The application to start.
        /// </param>
        /// <param name="mode">
        /// How many instances may run at once.
        /// </param>
        public static void OnEntry(RsApplicationBase app, ApplicationMode mode)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }

            app.OnEntry(mode);
        }

        /// <summary>
        /// Starts the application in the specified mode. In a single instance mode a second
        /// instance ends at once with <see cref="ExitCode.SingleInstanceRunning"/>.
        /// </summary>
        /// <param name="mode">
        /// How many instances may run at once.
        /// </param>
        public void OnEntry(ApplicationMode mode)
        {
            this.Mode = mode;
            string[] arguments = Environment.GetCommandLineArgs().Skip(1).ToArray();
            (this as IArgumentsApplication)?.AdjustStartupArguments(ref arguments);
            if (!this.SetStartArguments(arguments))
            {
                Environment.ExitCode = ExitCode.Failure;
                return;
            }

            if (mode != ApplicationMode.Multiple)
            {
                bool createdNew;
                this._instanceMutex = new Mutex(true, this.MutexName, out createdNew);
                if (!createdNew)
                {
                    this.Log.Message("{0} is already running.", this.ProductName);
                    Environment.ExitCode = ExitCode.SingleInstanceRunning;
                    return;
                }
            }

            try
            {
                Environment.ExitCode = this.Run();
            }
            finally
            {
                this._instanceMutex?.ReleaseMutex();
                this._instanceMutex?.Dispose();
            }
        }

        /// <summary>
        /// Brings the main window to the front and handles arguments passed on by another
        /// start of the application.
        /// </summary>
        /// <param name="arguments">
        /// The arguments of the other start.
        /// </param>
        public virtual void ActivationCallback(string[] arguments)
        {
            Window mainWindow = this.MainWindow;
            if (mainWindow != null)
            {
                if (mainWindow.WindowState == WindowState.Minimized)
                {
                    mainWindow.WindowState = WindowState.Normal;
                }

                mainWindow.Activate();
            }

            this.HandleExternalArguments(arguments);
        }

        /// <summary>
        /// Determines whether the specified windows may close without asking the user.
        /// </summary>
        /// <param name="windows">
        /// The windows that are closing.
        /// </param>
        /// <returns>
        /// True if they may close straight away.
        /// </returns>
        public virtual bool CanCloseWithoutInteraction(ISet<Window> windows)
        {
            return true;
        }

        /// <summary>
        /// Shuts the application down without asking the user.
        /// </summary>
        public void ForceExit()
        {
            this.Exiting = true;
            this.Shutdown();
        }

        /// <summary>
        /// Gets the service of the specified type; the application itself serves the types it
        /// implements, and the settings store and log are served too.
        /// </summary>
        /// <param name="serviceType">
        /// The type of service to get.
        /// </param>
        /// <returns>
        /// The service, or null when there is none of that type.
        /// </returns>
        public virtual object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                return null;
            }

            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }

            if (serviceType == typeof(ISettingsStore))
            {
                return this.SettingsStore;
            }

            if (serviceType.IsInstanceOfType(this.Log))
            {
                return this.Log;
            }

            return null;
        }

        /// <summary>
        /// Gets the service of the specified type.
        /// </summary>
        /// <typeparam name="TService">
        /// The type of service to get.
        /// </typeparam>
        /// <returns>
        /// The service, or null when there is none of that type.
        /// </returns>
        public TService GetService<TService>() where TService : class
        {
            return this.GetService(typeof(TService)) as TService;
        }

        /// <summary>
        /// Handles arguments passed on by another start of the application.
        /// </summary>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        /// <returns>
        /// True if they were handled.
        /// </returns>
        public virtual bool HandleExternalArguments(string[] arguments)
        {
            return false;
        }

        /// <summary>
        /// Runs the exit work: saves the settings and lets the derived class save its state.
        /// </summary>
        public void HandleOnExiting()
        {
            this.Exiting = true;
            this.HandleOnExiting(this.PersistentDirectory);
            this._settingsStore?.Save();
        }

        /// <summary>
        /// Asks the user about the specified closing windows; setting
        /// <see cref="CancelEventArgs.Cancel"/> keeps them open.
        /// </summary>
        /// <param name="windows">
        /// The windows that are closing.
        /// </param>
        /// <param name="e">
        /// The cancel flag.
        /// </param>
        public virtual void HandleWindowsClosing(ISet<Window> windows, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Exits the application when the windows may close.
        /// </summary>
        /// <param name="data">
        /// The data of the exit command.
        /// </param>
        public void OnExit(ExecuteCommandData data)
        {
            HashSet<Window> windows = new HashSet<Window>(this.Windows.Cast<Window>());
            if (!this.CanCloseWithoutInteraction(windows))
            {
                CancelEventArgs cancel = new CancelEventArgs();
                this.HandleWindowsClosing(windows, cancel);
                if (cancel.Cancel)
                {
                    return;
                }
            }

            this.ForceExit();
        }

        /// <summary>
        /// Keeps the arguments the application was started with.
        /// </summary>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        /// <returns>
        /// True if the application should start.
        /// </returns>
        public virtual bool SetStartArguments(string[] arguments)
        {
            this._startArguments = arguments ?? new string[0];
            return true;
        }

        /// <summary>
        /// Shows the theme in every window and keeps it in the editor settings file.
        /// </summary>
        /// <param name="theme">
        /// The theme to show.
        /// </param>
        public void SetTheme(ApplicationTheme theme)
        {
            RsApplicationThemeEngine.SetTheme(this.Resources, theme, false);
            this.CurrentTheme = theme;

            SingleFileSettingsStore editorSettings = new SingleFileSettingsStore(GetEditorSettingsPath(true));
            editorSettings.Load();
            editorSettings.RegisterSetting(RsApplicationThemeEngine.ThemeSetting, ApplicationTheme.Light);
            editorSettings.SetSetting(RsApplicationThemeEngine.ThemeSetting, theme);
            editorSettings.Save();
        }

        /// <summary>
        /// Shows the settings of the registered settings pages; the pages apply their settings
        /// and the store is saved when the user accepts.
        /// </summary>
        /// <param name="owner">
        /// The window that owns the settings window.
        /// </param>
        public void ShowSettingsWindow(Window owner)
        {
            SettingsViewModel viewModel = new SettingsViewModel(this.SettingsStore);
            RsWindow window = new RsWindow
            {
                Title = "Settings",
                Owner = owner,
                Width = 800,
                Height = 550,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new SettingsControl { DataContext = viewModel },
            };

            if (window.ShowDialog() == true)
            {
                foreach (ISettingsPage page in viewModel.ShownPages)
                {
                    page.ApplySettings(this.SettingsStore);
                }

                this._settingsStore.Save();
            }
        }

        /// <summary>
        /// When overridden in a derived class, creates the main window.
        /// </summary>
        /// <returns>
        /// The main window.
        /// </returns>
        protected abstract Window CreateMainWindow();

        /// <summary>
        /// When overridden in a derived class, saves the application's state on exit.
        /// </summary>
        /// <param name="persistentDirectory">
        /// The folder the application keeps its settings and layout in.
        /// </param>
        protected virtual void HandleOnExiting(string persistentDirectory)
        {
        }

        /// <summary>
        /// Called once the main window is shown.
        /// </summary>
        /// <param name="mainWindow">
        /// The main window.
        /// </param>
        /// <returns>
        /// The work started for the shown window.
        /// </returns>
        protected virtual Task OnMainWindowShown(Window mainWindow)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the start-up work once WPF has started.
        /// </summary>
        /// <param name="e">
        /// The start-up data.
        /// </param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.StartupCore(e);
            this.ApplicationInitialised = true;
        }

        /// <summary>
        /// Runs the exit work when WPF shuts down.
        /// </summary>
        /// <param name="e">
        /// The exit data.
        /// </param>
        protected override void OnExit(ExitEventArgs e)
        {
            this.HandleOnExiting();
            base.OnExit(e);
            LogFactory.ApplicationShutdown();
        }

        /// <summary>
        /// Applies the theme, then creates and shows the main window.
        /// </summary>
        /// <param name="e">
        /// The start-up data.
        /// </param>
        protected virtual void StartupCore(StartupEventArgs e)
        {
            RsApplicationThemeEngine.SetTheme(this.Resources, this.CurrentTheme, false);
            Window mainWindow = this.CreateMainWindow();
            if (mainWindow == null)
            {
                return;
            }

            this.MainWindow = mainWindow;
            mainWindow.Show();
            this.OnMainWindowShown(mainWindow);
        }

        /// <summary>
        /// Registers a command line option. Options must be registered before the start
        /// arguments are set, in the constructor of the derived class.
        /// </summary>
        /// <param name="name">
        /// The long name of the option.
        /// </param>
        /// <param name="argType">
        /// Whether the option takes a value.
        /// </param>
        /// <param name="description">
        /// The description shown in the usage text.
        /// </param>
        protected void RegisterCommandlineArg(string name, LongOption.ArgType argType, string description)
        {
            this._registeredOptions.Add(new LongOption(name, argType, description));
        }

        /// <summary>
        /// Gets the command line options registered by the derived class.
        /// </summary>
        /// <returns>
        /// The registered options.
        /// </returns>
        protected LongOption[] GetRegisteredOptions()
        {
            return this._registeredOptions.ToArray();
        }

        /// <summary>
        /// Gets the arguments the application was started with.
        /// </summary>
        /// <returns>
        /// The start arguments.
        /// </returns>
        protected string[] GetStartArguments()
        {
            return this._startArguments;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsApplicationBase {Class}
} // LORVIVIO.Editor.Controls {Namespace}
