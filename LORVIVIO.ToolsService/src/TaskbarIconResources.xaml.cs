/*
 * Code-behind for the taskbar icon's resource dictionary, handling its context-menu commands:
 * opening the services window over the application's shared view-model, restarting, and exiting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.OS;
using LORVIVIO.Editor.Controls;


namespace LORVIVIO.ToolsService
{
   
    /// <summary>
    /// Tools Services common taskbar icon resources.
    /// </summary>
    internal partial class TaskbarIconResources : ResourceDictionary
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskbarIconResources()
        {
            this.InitializeComponent();
        }
        #endregion // Constructor

        #region Event Handlers
        /// <summary>
        /// ContextMenu "View Local Services..." click event.
        /// </summary>
        private void ViewLocalServicesClick(Object sender, RoutedEventArgs e)
        {
            ServicesWindow window = new ServicesWindow();
            // The view-model is assigned only in ToolsServiceApp.OnImportsSatisfied, so the window
            // has no data if that never ran.
            window.DataContext = ((ToolsServiceApp)Application.Current).ServicesViewModel;
            // Modal; because the application shuts down only explicitly, closing this window
            // leaves the application running.
            window.ShowDialog();
        }

        /// <summary>
        /// ContextMenu "Restart" click event.
        /// </summary>
        private void RestartClick(Object sender, RoutedEventArgs e)
        {
            Process currentProc = Process.GetCurrentProcess();
            if (!currentProc.IsBootstrapped())
            {
                // Without a bootstrapper, the message tells the user where the restart script
                // lives, but the shutdown below still goes ahead.
                String bootstrapper = Environment.ExpandEnvironmentVariables("%RS_TOOLSROOT%\\bin\\ToolsService.bat");
                RsMessageBox.Show( 
                    String.Format(ToolsService.Resources.StringTable.ApplicationRestartNoBootstrapper, Path.GetFullPath(bootstrapper)), 
                    ToolsService.Resources.StringTable.ApplicationCaption);
            }

            RsApplication app = (RsApplication)RsApplication.Current;
            // ExitCode.Restart sets this apart from the Exit command, which shuts down with no
            // exit code given.
            app.Shutdown(ExitCode.Restart);
        }

        /// <summary>
        /// ContextMenu "Exit" click event.
        /// </summary>
        private void ExitClick(Object sender, RoutedEventArgs e)
        {
            RsApplication app = (RsApplication)RsApplication.Current;
            app.Shutdown();
        }
        #endregion // Event Handlers
    } // TaskbarIconResources
} // LORVIVIO.ToolsService
