using System.Linq;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Controls.Bugstar;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.MapViewer.Overlays;
using System;
using System.Collections.Generic;
using System.Windows;
namespace MapViewer
{
    /// <summary>
    /// Main entry point class for the <see cref="MapViewerApp"/> program.
    /// </summary>
    public class MapViewerApp : RsApplication
    {
        #region Fields
        private IBugstarService _bugstarService;
        private IList<IOverlayDescription> _overlayDescriptions;
        #endregion Fields

        #region Entry Point
        /// <summary>
        /// Main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The application is started in single mode and shuts down when its last window
            // closes.
            RsApplication.OnEntry(
                new MapViewerApp(args) { ShutdownMode = ShutdownMode.OnLastWindowClose },
                ApplicationMode.Single);
        }
        #endregion // Entry Point

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="MapViewerApp"/> class.
        /// </summary>
        /// <param name="args"></param>
        public MapViewerApp(string[] args)
        {
        } // Constructor
        #endregion // Constructor

        #region RsApplication Methods
        protected override bool MakeLayoutPersistent
        {
            get { return true; }
        }

        /// <summary>
        /// This method is called after the OnExiting method to determine if the application
        /// should cancel closing
        /// </summary>
        public override bool CanCloseWithoutInteraction(ISet<Window> windows)
        {
            // Returning false means closing always goes through HandleWindowsClosing rather than
            // closing silently.
            return false;
        }

        /// <summary>
        /// Gets the service associated with the specified type.
        /// </summary>
        /// <param name="serviceType">
        /// An object that defines the type of service object to get.
        /// </param>
        /// <returns>
        /// A service object of type serviceType -or- null if there is no service object
        /// of type serviceType.
        /// </returns>
        public override Object GetService(Type serviceType)
        {
            if (serviceType == typeof(IBugstarService))
            {
                return _bugstarService;
            }
            else
            {
                return base.GetService(serviceType);
            }
        }
        /// <summary>
        /// Overlays are only closed when the main window is among the windows closing.
        /// </summary>
        public override void HandleWindowsClosing(ISet<Window> windows, System.ComponentModel.CancelEventArgs e)
        {
            MainWindow mainWindow = this.MainWindow as MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            if (!windows.Contains(mainWindow))
            {
                return;
            }

            try
            {
                Commands.CloseAllOverlaysAction action = new Commands.CloseAllOverlaysAction(this);
                // Closing all overlays may prompt the user. Cancelling that prompt surfaces as
                // OperationCanceledException, which is turned into a cancelled close here.
                action.Execute(mainWindow.ResolveViewModel(null));
            }
            catch (OperationCanceledException)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Called by the Startup method in this class to actually take control of 
        /// creating and showing the window(s); giving us the opportunity to override the logic.
        /// </summary>
        protected override void StartupCore(StartupEventArgs e)
        {
            // The service is created before the base startup so that GetService can return it once
            // windows exist.
            _bugstarService = new BugstarService(Log, CommandOptions.Project);

            OverlayComposer composer = null;
            try
            {
                composer = new OverlayComposer();
                // ToList copies the descriptions before the composer is disposed in the finally
                // block. A lazy sequence could not be enumerated after that.
                _overlayDescriptions = composer.OverlayDescriptions.ToList();                
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unable to gather the overlay descriptions.");
            }
            finally
            {
                if (composer != null)
                {
                    composer.Dispose();
                }
            }

            // Runs last so that the service and the overlay descriptions are already set up for
            // the base startup.
            base.StartupCore(e);
        }

        protected override void HandleOnExiting(String persistentDirectory)
        {
            base.HandleOnExiting(persistentDirectory);
        }

        protected override Window CreateMainWindow()
        {
            // Receives the descriptions gathered in StartupCore, which may be null.
            return new MainWindow(this, Log, _overlayDescriptions);
        }
        #endregion // RsApplication Methods
    } // MapViewer.MapViewerApp {Class}
} // MapViewer {Namespace}
