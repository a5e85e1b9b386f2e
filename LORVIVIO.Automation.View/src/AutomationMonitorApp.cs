using System;
using System.Windows;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls;

namespace LORVIVIO.Automation.View
{
    /// <summary>
    /// Starts the automation monitor: the data context over the project's automation services
    /// and the bug tracker's users, shown in the monitor window.
    /// </summary>
    public class AutomationMonitorApp : RsApplication
    {
        #region Entry Point
        /// <summary>
        /// Main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            RsApplication.OnEntry(
                new AutomationMonitorApp { ShutdownMode = ShutdownMode.OnMainWindowClose },
                ApplicationMode.Multiple);
        }
        #endregion // Entry Point

        #region RsApplication Methods
        /// <summary>
        /// Creates the data context from the tools configuration and shows it, jobs sorted by
        /// their submission time.
        /// </summary>
        protected override Window CreateMainWindow()
        {
            AutomationMonitorDataContext dataContext = new AutomationMonitorDataContext(
                this.CommandOptions.Config,
                ConfigFactory.CreateBugstarConfig(this.Log, this.CommandOptions.Project));
            return new AutomationMonitorWindow(dataContext, InitialJobSortMember.SubmittedAt);
        }
        #endregion // RsApplication Methods
    } // LORVIVIO.Automation.View.AutomationMonitorApp {Class}
} // LORVIVIO.Automation.View {Namespace}
