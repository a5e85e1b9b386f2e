using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Controls.Bugstar;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Editor.Controls.Perforce;
using LORVIVIO.ToolsService;
using LORVIVIO.ToolsService.Contracts;
using LORVIVIO.ToolsService.Resources;

namespace LORVIVIO.ToolsService
{

    /// <summary>
    /// Main application class for the ToolsService application.
    /// </summary>
    internal class ToolsServiceApp : RsApplication, IPartImportsSatisfiedNotification
    {
        #region Properties
        /// <summary>
        /// Provides the unique name that the service will be registered with the 
        /// global services collection under.
        /// </summary>
        public override string UniqueName
        {
            get { return ("ToolsService"); }
        }

        /// <summary>
        /// Contained Services view-model.
        /// </summary>
        public ServicesViewModel ServicesViewModel
        {
            get { return this._servicesViewModel; }
        }
        #endregion // Properties

        #region Application Main Entry Point
        /// <summary>
        /// Application main entry-point
        /// </summary>
        [STAThreadAttribute()]
        public static void Main()
        {
            ToolsServiceApp app = new ToolsServiceApp();
            // The application has no main window, so explicit shutdown stops it from exiting when
            // no window is open. Only the menu Shutdown calls end the process.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            ToolsServiceApp.OnEntry(app, ApplicationMode.Single);
        }
        #endregion // Application Main Entry Point

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ToolsServiceApp()
            : base()
        {
            // An empty argument list is passed, so the options rely on their defaults rather than
            // the real command line.
            this._options = new CommandOptions(new String[] { }, new LongOption[] { }, true);
            this._log = LogFactory.ApplicationLog;
            this._services = new List<IToolsService>();
            this._servicesViewModel = null;
            this._perforceService = null;
            this._bugstarService = null;

            // The merge happens in the constructor so that FindResource("TaskbarIcon") in
            // OnStartup can resolve the icon.
            this.MergeTaskbarIconResources();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Called when all parts have been imported for the type
        /// </summary>
        public void OnImportsSatisfied()
        {
            // MEF calls this after ComposeParts fills _services, so the view-model sees the
            // imported services rather than the empty list created in the constructor.
            this._servicesViewModel = new ServicesViewModel(this._services);
        }

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">An object that specifies the type of service object to get.</param>
        /// <returns>A service object of type serviceType. -or- null if there is no service object of type serviceType.</returns>
        public override object GetService(Type serviceType)
        {
            if (typeof(IPerforceService) == serviceType)
            {
                // Each service is created lazily on first request and cached, so every caller
                // receives the same instance.
                if (this._perforceService == null)
                {
                    this._perforceService = new PerforceService();
                }

                return this._perforceService;
            }
            else if (typeof(IBugstarService) == serviceType)
            {
                if (this._bugstarService == null)
                {
                    this._bugstarService = new BugstarService(LogFactory.ApplicationLog, this._options.Project);
                }

                return this._bugstarService;
            }

            return base.GetService(serviceType);
        }
        #endregion // Methods

        #region Overrides
        protected override Window CreateMainWindow()
        {
            // Returning null means no main window is created. The tray icon is the only UI.
            return (null);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Composition must run before the start loop, because until then _services is the
            // empty list from the constructor.
            this.Initialise(this._log);
            Application.Current.Exit += this.HandleOnExiting;

            this._log.Message("Starting services.");
            foreach (IToolsService service in this._services)
            {
                if (ServiceState.Running != service.Status)
                {
                    // Each service is started only if it is not already running, which avoids a
                    // double start.
                    service.Start(this._log, this.CommandOptions.Config);
                }
            }

            this._log.Message("Initialising the taskbar icon.");
            // FindResource throws if the merge in the constructor failed and the key is therefore
            // absent.
            this._taskbarIcon = (RsTaskbarIcon)base.FindResource("TaskbarIcon");
            this._taskbarIcon.ToolTipText = StringTable.ApplicationToolTip;

            // Register system events for session end, so we can save the log.
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        /// <summary>
        /// Occurs when the service is starting to shut down.
        /// </summary>
        protected void HandleOnExiting(object sender, ExitEventArgs e)
        {
            // Deregister system events, we've already flushed the log.
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;

            this._log.Message("Stopping services.");
            foreach (IToolsService service in this._services)
            {
                if (ServiceState.Stopped != service.Status)
                {
                    service.Stop(this._log);
                }
            }
        }
        #endregion // Overrides

        #region Private Methods
        /// <summary>
        /// Merges the generic taskbar icon resources file (for late 
        /// binding).
        /// </summary>
        /// <remarks>Merging the taskbar icon resources into the 
        /// Application.Resources list allows UI controls to reference these resources
        /// as are part of the application resources list.
        /// </remarks>
        private void MergeTaskbarIconResources()
        {
            // A failed lookup or pack load returns silently, leaving the icon resource
            // unavailable.
            Collection<ResourceDictionary> mergedDictionaries = base.Resources.MergedDictionaries;
            if (mergedDictionaries == null)
            {
                return;
            }

            // The pack URI names this assembly. Renaming the assembly or moving the XAML file
            // breaks the lookup.
            String resourcePath = @"pack://application:,,,/LORVIVIO.ToolsService;component/TaskbarIconResources.xaml";
            Uri uri = new Uri(resourcePath, UriKind.RelativeOrAbsolute);
            ResourceDictionary resource = new ResourceDictionary();
            try
            {
                resource.Source = uri;
            }
            catch (Exception)
            {
                return;
            }
            mergedDictionaries.Add(resource);
        }

        /// <summary>
        /// Initialise the application
        /// </summary>
        private void Initialise(IUniversalLog log)
        {
            this._log.Debug("ToolsServiceApp::Initialise()");

            // Construct composition container.
            Assembly assembly = Assembly.GetCallingAssembly();
            String assemblyLocation = Path.GetDirectoryName(assembly.Location);
            AggregateCatalog aggregateCatalog = new AggregateCatalog();
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(assembly));
            aggregateCatalog.Catalogs.Add(new DirectoryCatalog(assemblyLocation, "LORVIVIO.ToolsService.*.dll"));
            _container = new CompositionContainer(aggregateCatalog);

            try
            {
                // A composition error is logged and not rethrown, so startup continues with
                // whatever services were imported.
                _container.ComposeParts(this); // Fills [Import]ed members.
            }
            catch (CompositionException ex)
            {
                log.ToolException(ex, "ToolsService MEF Composition Exception");
                foreach (CompositionError cError in ex.Errors)
                    log.ToolException(cError.Exception, cError.Description);
            }
        }

        /// <summary>
        /// Occurs when the user is logging out by ending a Windows session or the system is shutting down.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            this._log.Debug("ToolsServiceApp::SystemEvents_SessionEnding()");
            this._log.Message("User-session ending; notifying services.");

            foreach (IToolsService service in this._services)
            {
                // Every service is stopped regardless of its state, so this path and the Exit
                // handler may both reach Stop.
                service.Stop(this._log);
            }
        }
        #endregion // Private Methods

        #region Member Data
        /// <summary>
        /// Universal log instance for the application.
        /// </summary>
        private IUniversalLog _log;

        /// <summary>
        /// Parsed command line options.
        /// </summary>
        private CommandOptions _options;

        /// <summary>
        /// Multipart Composition Container.
        /// </summary>
        private CompositionContainer _container;

        /// <summary>
        /// Tools Service Services.
        /// </summary>
        [ImportMany(typeof(IToolsService), AllowRecomposition = false)]
        private IEnumerable<IToolsService> _services;

        /// <summary>
        /// Services view-model.
        /// </summary>
        private ServicesViewModel _servicesViewModel;

        private IPerforceService _perforceService;

        private IBugstarService _bugstarService;

        /// <summary>
        /// The taskbar icon (defined in resources).
        /// </summary>
        private RsTaskbarIcon _taskbarIcon;
        #endregion // Member Data
    } // ToolsServiceApp
} // LORVIVIO.ToolsService
