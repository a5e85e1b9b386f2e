using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORVIVIO.Automation.Commands;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.View
{
    /// <summary>
    /// The automation monitor window: the services of the project's automation setup, the jobs
    /// of the selected service and the commands on the selected jobs.
    /// </summary>
    public partial class AutomationMonitorWindow : Window
    {
        #region Constructors
        /// <summary>
        /// Shows the data context, its jobs sorted by the given member.
        /// </summary>
        public AutomationMonitorWindow(AutomationMonitorDataContext dataContext, InitialJobSortMember sortMember)
        {
            InitializeComponent();
            this.DataContext = dataContext;

            new RefreshAction(this.ResolveDataContext).AddBinding(AutomationMonitorCommands.Refresh, this);
            new SkipJobAction(this.ResolveDataContext).AddBinding(AutomationMonitorCommands.SkipJob, this);
            new DownloadJobLogAction(this.ResolveDataContext).AddBinding(AutomationMonitorCommands.DownloadJobLog, this);
            new DownloadJobOutputAction(this.ResolveDataContext).AddBinding(AutomationMonitorCommands.DownloadJobOutput, this);

            // The download members sort the downloads, the others the jobs.
            string list = "Jobs";
            string path;
            switch (sortMember)
            {
                case InitialJobSortMember.Priority: path = "Job.Priority"; break;
                case InitialJobSortMember.Changelist: path = "Trigger.Changelist"; break;
                case InitialJobSortMember.Username: path = "Trigger.Username"; break;
                case InitialJobSortMember.SubmittedAt: path = "Job.CreatedAt"; break;
                case InitialJobSortMember.ProcessedAt: path = "Job.ProcessedAt"; break;
                case InitialJobSortMember.ProcessingHost: path = "Job.ProcessingHost"; break;
                case InitialJobSortMember.DownloadSize: list = "DownloadJobs"; path = "OutputFileSize"; break;
                case InitialJobSortMember.DownloadProgress: list = "DownloadJobs"; path = "DownloadProgress"; break;
                default: path = sortMember.ToString(); break;
            }
            ((CollectionViewSource)this.Resources[list]).SortDescriptions.Add(new SortDescription(path, ListSortDirection.Ascending));
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// The data context the commands act on.
        /// </summary>
        private AutomationMonitorDataContext ResolveDataContext(CommandData data)
        {
            return (AutomationMonitorDataContext)this.DataContext;
        }

        /// <summary>
        /// Selects the automation service chosen in the tree and polls its jobs.
        /// </summary>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AutomationMonitorDataContext dataContext = (AutomationMonitorDataContext)this.DataContext;
            dataContext.SelectedAutomationService = e.NewValue as AutomationServiceViewModel;
            dataContext.UpdateTitle();
            dataContext.RefreshAsync();
        }

        /// <summary>
        /// Hands the selected jobs to the data context, which the commands act on.
        /// </summary>
        private void OnSelectedJobsChanged(object sender, SelectionChangedEventArgs e)
        {
            ((AutomationMonitorDataContext)this.DataContext).SelectedJobs =
                ((ListView)sender).SelectedItems.Cast<JobViewModel>().ToArray();
        }
        #endregion // Methods
    } // LORVIVIO.Automation.View.AutomationMonitorWindow {Class}
} // LORVIVIO.Automation.View {Namespace}
