using System;
using System.Security;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Automation;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.SourceControl.Perforce;
using TaskStatus = LORVIVIO.Pipeline.Automation.Common.Tasks.TaskStatus;

namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// Data context for the automation monitor; provides values to be displayed in the window.
    /// </summary>
    public class AutomationMonitorDataContext : NotifyPropertyChangedBase
    {
        #region Properties

        /// <summary>
        /// Using Coordinated Universal Time (UTC)?
        /// </summary>
        public bool UseUTC
        {
            get { return _useUTC; }
            set { SetProperty(ref _useUTC, value); }
        }
        private bool _useUTC;

        /// <summary>
        /// Collection of projects.
        /// </summary>
        public ObservableCollection<ProjectViewModel> Projects
        {
            get { return _projects; }
            private set { SetProperty(ref _projects, value); }
        }
        private ObservableCollection<ProjectViewModel> _projects;

        /// <summary>
        /// Currently selected automation service.
        /// </summary>
        public AutomationServiceViewModel SelectedAutomationService
        {
            get { return _selectedAutomationService; }
            set { SetProperty(ref _selectedAutomationService, value); }
        }
        private AutomationServiceViewModel _selectedAutomationService;

        /// <summary>
        /// Value indicating whether we're connected to the Automation Monitor on the server.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            private set { SetProperty(ref _isConnected, value); }
        }
        private bool _isConnected;

        /// <summary>
        /// Value indicating whether any jobs exist.
        /// </summary>
        public bool HasJobs
        {
            get { return _hasJobs; }
            private set { SetProperty(ref _hasJobs, value); }
        }
        private bool _hasJobs;

        /// <summary>
        /// Collection of jobs currently being executed.
        /// </summary>
        public ObservableCollection<JobViewModel> Jobs
        {
            get { return _jobs; }
            private set
            {
                SetProperty(ref _jobs, value);
                // HasJobs is only recomputed when the collection is replaced, not when items are
                // added to or removed from it.
                HasJobs = _jobs.Count > 0;
            }
        }
        private ObservableCollection<JobViewModel> _jobs;

        /// <summary>
        /// List of currently selected jobs view models.
        /// </summary>
        public IEnumerable<JobViewModel> SelectedJobs
        {
            get { return _selectedJobs; }
            set { _selectedJobs = value; }
        }
        private IEnumerable<JobViewModel> _selectedJobs;
		
		/// <summary>
        /// Collection of jobs with downloaded files.
        /// </summary>
        public ObservableCollection<JobDownloadViewModel> DownloadJobs
        {
            get { return _downloadJobs; }
            private set { SetProperty(ref _downloadJobs, value); }
        }
        private ObservableCollection<JobDownloadViewModel> _downloadJobs;

        /// <summary>
        /// Value indicating whether any clients exist.
        /// </summary>
        public bool HasClients
        {
            get { return _hasClients; }
            private set { SetProperty(ref _hasClients, value); }
        }
        private bool _hasClients;

        /// <summary>
        /// Collection of clients currently connected.
        /// </summary>
        public ObservableCollection<ClientViewModel> Clients
        {
            get { return _clients; }
            private set
            {
                SetProperty(ref _clients, value);
                // As with Jobs, HasClients tracks replacement of the collection, not changes to
                // its items.
                HasClients = _clients.Count > 0;
            }
        }
        private ObservableCollection<ClientViewModel> _clients;

        /// <summary>
        /// Title of the window
        /// </summary>
        public String Title
        {
            get { return m_sTitle; }
            private set
            {
                SetProperty(ref m_sTitle, value);
            }
        }
        private String m_sTitle;

        /// <summary>
        /// Status bar message; that normally states when the last refresh took place.
        /// </summary>
        public String StatusText
        {
            get { return _statusText; }
            private set
            {
                SetProperty(ref _statusText, value);
            }
        }
        private String _statusText;

        /// <summary>
        /// The color of the background for normal job line items.
        /// </summary>
        public Color OwnerColor
        {
            get { return _ownerColor; }
            set { SetProperty(ref _ownerColor, value); }
        }
        private Color _ownerColor;

        /// <summary>
        /// The color of the background for finished job line items.
        /// </summary>
        public Color CompletedOwnerColor
        {
            get { return _completedOwnerColor; }
            set { SetProperty(ref _completedOwnerColor, value); }
        }
        private Color _completedOwnerColor;

        /// <summary>
        /// The color of the background for Active Download.
        /// </summary>
        public Color ActiveDownloadColor
        {
            get { return _activeDownloadColor; }
            set { SetProperty(ref _activeDownloadColor, value); }
        }
        private Color _activeDownloadColor;

        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; data context.
        /// </summary>
        public AutomationMonitorDataContext(IConfig config, IBugstarConfig bugstarConfig)
        {
            this._config = config;
            this._bugstarConfig = bugstarConfig;
            this._automationLock = new Object();

            this.IsConnected = false;
            this.Projects = new ObservableCollection<ProjectViewModel>();
            this.Jobs = new ObservableCollection<JobViewModel>();
            this.DownloadJobs = new ObservableCollection<JobDownloadViewModel>();
            this.Clients = new ObservableCollection<ClientViewModel>();
            // Alpha 100 of 255 keeps these backgrounds partly transparent over the rows.
            this.OwnerColor = Color.FromArgb(100, 0, 128, 0);
            this.CompletedOwnerColor = Color.FromArgb(100, 0, 200, 0);
            // Starts as an empty array rather than null so the Can... checks can enumerate the
            // selection before the view sets it, and return false.
            this._selectedJobs = new JobViewModel[0];
            this.Title = String.Empty;
            // The services config must be loaded before RefreshServicesAsync, which reads it to
            // build Projects; that method loads it again itself.
            ReloadAutomationConfig();
            RefreshServicesAsync();
            // Unlike _bugstarUsers, _bugstarConfig might be set to a default value when using automated logging tasks, so
            // the default constructor of BugstarConnection can't be used.
            BugstarConnection connection = new BugstarConnection(bugstarConfig.RESTService, bugstarConfig.AttachmentService);
            // The project users are loaded synchronously during construction, so the data context
            // is not created until the login and user lookup have returned; a failure there throws
            // out of the constructor.
            connection.Login(_bugstarConfig.ReadOnlyUsername, _bugstarConfig.ReadOnlyPassword, String.Empty);
            Project project = Project.GetProjectById(connection, _bugstarConfig.ProjectId);
            _bugstarUsers = project.Users;
        }
        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Updates the title depending on the selected automation service.
        /// </summary>
        public void UpdateTitle()
        {
            if (this.SelectedAutomationService != null)
            {
                this.Title = this.SelectedAutomationService.DisplayName;
            }
            else
            {
                this.Title = String.Empty;
            }
        }

        /// <summary>
        /// Updates the status text to take in account the last time the automation monitor refreshed.
        /// </summary>
        public void UpdateStatusText()
        {
            // The timestamp is always captured in UTC; only the text shown depends on UseUTC,
            // converting to local time for display. Changing UseUTC does not rewrite the text
            // until this method is called again.
            this._refreshTimestamp = DateTime.UtcNow;
            if (this.UseUTC)
            {
                this.StatusText = String.Format("Refreshed: {0} (UTC)", this._refreshTimestamp.ToString("F"));
            }
            else
            {
                this.StatusText = String.Format("Refreshed: {0} (Local Time)", this._refreshTimestamp.ToLocalTime().ToString("F"));
            }
        }
        
        /// <summary>
        /// Asynchronously refresh the data context.
        /// </summary>
        /// <remarks>
        /// The data from the server is first pulled and the main thread is then awoken for 
        /// the creation of the view model objects because looking up the id's for the 
        /// corresponding objects in the studios collection requires the use of thread affinity.
        /// </remarks>
        async public void RefreshAsync()
        {
            UpdateStatusText();
            if (this.SelectedAutomationService == null)
            {
                this.IsConnected = false;
                return;
            }

            bool successful = false;
            IEnumerable<WorkerStatus> clientStatus = null;
            IEnumerable<TaskStatus> taskStatus = null;
            // successful, clientStatus and taskStatus are written inside the background task and
            // read only after the await below, so the await orders the writes before the reads.

            // Step 1: Spawn a task that pulls the required data from the automation service.
            Task queryTask =
                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            AutomationAdminConsumer consumer =
                                new AutomationAdminConsumer(
                                    new Uri(
                                        new Uri(this.SelectedAutomationService.AutomationService.ServerHost),
                                        "automation.svc"
                                    )
                                );

                            clientStatus = consumer.Clients();
                            taskStatus = consumer.Monitor();

                            // The service is treated as reachable only when the monitor returns at
                            // least one task status; an empty or null result counts the same as a
                            // failed call, so IsConnected goes false and the job and client lists
                            // keep their previous contents.
                            if (taskStatus == null || taskStatus.Count<TaskStatus>() == 0)
                            {
                                successful = false;
                            }
                            else
                            {
                                successful = true;
                            }
                        }
                        catch (Exception)
                        {
                            successful = false;
                        }
                    }
                );
            // WhenAll over a single task is equivalent to awaiting queryTask directly; the wrapper
            // is kept so further query tasks can be added to the array.
            await Task.WhenAll(new[] { queryTask });

            // Set after the query task has finished, so the flag always reflects the outcome of
            // this refresh; when the query threw, the exception was swallowed and successful stays
            // false.
            this.IsConnected = successful;
            if (successful == true)
            {
                // Step 2: Build the job and clients collections which both requires the studios
                // (accessed via config) either on or with the thread affinity of the main thread.
                RefreshAsync(taskStatus, clientStatus);
            }
            return;
        }

        /// <summary>
        /// Asynchronously refresh the collections of job and client view models.
        /// </summary>
        /// <param name="taskStatus"></param>
        /// <param name="clientStatus"></param>
        async public void RefreshAsync(
            IEnumerable<TaskStatus> taskStatus,
            IEnumerable<WorkerStatus> clientStatus
        )
        {
            // Every task status is turned into job view models. The selected service is captured
            // here, on the calling thread; when none is selected RebuildJobViewModels receives null
            // and returns an empty array.
            AutomationServiceViewModel service = this.SelectedAutomationService;
            Task<IEnumerable<JobViewModel>> jobTask = 
                Task.Factory.StartNew<IEnumerable<JobViewModel>>(
                    RebuildJobViewModels,
                    service == null ? null :
                        new Tuple<IEnumerable<TaskStatus>, IAutomationServiceConfig>(taskStatus, service.AutomationService)
                );
            Task<IEnumerable<ClientViewModel>> clientTask =
                Task.Factory.StartNew<IEnumerable<ClientViewModel>>(
                    RebuildClientViewModels, clientStatus
                );
            await Task.WhenAll(new Task[] { jobTask, clientTask });

            // Both collections are replaced as whole new instances rather than edited in place, so
            // the setters fire property change notifications and recompute HasJobs and HasClients.
            // These assignments run after the await, back on the calling context, which keeps the
            // bound collections off the worker threads.
            this.Jobs = new ObservableCollection<JobViewModel>(jobTask.Result);
            this.Clients = new ObservableCollection<ClientViewModel>(clientTask.Result);
            OnRefreshSelectedService();
        }

        /// <summary>
        /// Refresh the automation service configuration settings.
        /// </summary>
        async public void RefreshServicesAsync()
        {
            ReloadAutomationConfig();
            this.Projects = new ObservableCollection<ProjectViewModel>(RebuildProjectViewModels());
            OnRefreshServices();
        }

        /// <summary>
        ///   Checks to see if a given type for the given job has already been downloaded.
        ///   If it has it will return true otherwise it will return false.
        /// </summary>
        /// <param name="jobDownloadType">
        ///   Type of thing we are wanting to download (Log or Output)
        /// </param>
        /// <param name="id">
        ///   The id of the job we are testing.
        /// </param>
        /// <returns>
        ///   True if the jobs item is already in the download list otherwise false.
        /// </returns>
        public bool CheckIfJobFilesHaveBeenDownloaded(IMessageBoxService msgBoxService, JobDownloadType jobDownloadType,
            Guid id)
        {
            // A job may appear in the download list once per download type, so a Log and an Output
            // entry for the same job are both allowed; only a repeat of the same job id and type
            // is reported.
            if (this.DownloadJobs.Where(n => n.Job.Id.Equals(id) &&
                n.DownloadType.Equals(jobDownloadType)).Any())
            {
                String messageBoxText =
                    String.Format("The {0} for job {1} is already in your Download Jobs list.", jobDownloadType.ToString(),
                    id.ToString());
                msgBoxService.Show(messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determine whether any job is in the given state.
        /// </summary>
        /// <returns></returns>
        public bool ContainsItemsWithJobState(JobState state)
        {
            return Jobs.Any(item => item.State == state);
        }

        /// <summary>
        ///   Can we download the logs for all of the currently selected jobs?
        /// </summary>
        public bool CanDownloadSelectedJobsLogs()
        {
            return AreAllJobsLogDownloadable(this.SelectedJobs);
        }

        /// <summary>
        /// Instruct all of the currently selected jobs to have their log folders downloaded.
        /// </summary>
        /// <returns></returns>
        async public Task OnDownloadJobLog(IMessageBoxService msgBoxService)
        {
            IConfig config = ConfigFactory.CreateConfig();
            // Let's populate our jobsToDownload list.
            List<JobDownloadViewModel> jobsToDownload = new List<JobDownloadViewModel>();
            // Every selected job is added to DownloadJobs before any download starts, so the list
            // shows all queued items straight away. No duplicate check is done here;
            // CheckIfJobFilesHaveBeenDownloaded is the separate check for a job and type already
            // in the list.
            foreach (JobViewModel job in this.SelectedJobs)
            {
                JobDownloadViewModel newItem = new JobDownloadViewModel(config, JobDownloadType.Log, job);
                this.DownloadJobs.Add(newItem);
                jobsToDownload.Add(newItem);
            }

            // Now we process the download jobs list.
            foreach (JobDownloadViewModel download in jobsToDownload)
            {
                // A new task list is made per item and awaited before the next one, so downloads
                // run one at a time in selection order rather than in parallel.
                var tasks = new List<Task>();
                tasks.Add(download.DownloadJobLogAsync());
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Determine whether all the jobs given are in a state where their log files can still be downloaded.
        /// </summary>
        /// <param name="jobs"></param>
        /// <returns></returns>
        public bool AreAllJobsLogDownloadable(IEnumerable<JobViewModel> jobs)
        {
            IEnumerable<JobViewModel> filteredJobs =
                jobs.Where(j => j.State.Equals(JobState.Completed) || j.State.Equals(JobState.Errors));
            // An empty selection returns false, so the download command stays disabled when
            // nothing is selected. The source sequence is enumerated three times, so a lazily
            // evaluated selection is re-run each time.
            return ((jobs.Count() == filteredJobs.Count()) && (jobs.Count() > 0));
        }

        /// <summary>
        ///   Can we download the output for all of the currently selected jobs?
        /// </summary>
        public bool CanDownloadSelectedJobsOutput()
        {
            return AreAllJobsDataDownloadable(this.SelectedJobs);
        }

        /// <summary>
        /// Instruct all of the currently selected jobs to have their output folders downloaded.
        /// </summary>
        /// <returns></returns>
        async public Task OnDownloadJobOutput(IMessageBoxService msgBoxService)
        {
            IConfig config = ConfigFactory.CreateConfig();
            // Let's populate our jobsToDownload list.
            List<JobDownloadViewModel> jobsToDownload = new List<JobDownloadViewModel>();
            foreach (JobViewModel job in this.SelectedJobs)
            {
                JobDownloadViewModel newItem = new JobDownloadViewModel(config, JobDownloadType.Output, job);
                this.DownloadJobs.Add(newItem);
                jobsToDownload.Add(newItem);
            }

            // Now we process the download jobs list.
            foreach (JobDownloadViewModel download in jobsToDownload)
            {
                // Output downloads are likewise run one at a time: each item's download completes
                // before the next one starts.
                var tasks = new List<Task>();
                tasks.Add(download.DownloadOutputFilesAsync());
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Determine whether all the jobs given are finished map export jobs whose output can still be downloaded.
        /// </summary>
        /// <param name="jobs"></param>
        /// <returns></returns>
        public bool AreAllJobsDataDownloadable(IEnumerable<JobViewModel> jobs)
        {
            IEnumerable<JobViewModel> filteredJobs =
                jobs.Where(j => j.State.Equals(JobState.Completed) && j.Job is MapExportJob);
            // Output is only offered for completed MapExportJob jobs; an errored job, or a job of
            // any other type, disables the command for the whole selection. As with logs, an empty
            // selection returns false.
            return ((jobs.Count() == filteredJobs.Count()) && (jobs.Count() > 0));
        }

        /// <summary>
        ///   Can all of the currently selected jobs be skipped?
        /// </summary>
        public bool CanSkipSelectedJobs()
        {
            return AreAllJobsSkippable(this.SelectedJobs);
        }

        /// <summary>
        /// Instruct all of the currently selected jobs to be skipped.
        /// </summary>
        /// <returns></returns>
        async public Task OnSkipJobs()
        {
            foreach (JobViewModel job in this.SelectedJobs)
            {
                // A consumer is built per job from the job's own admin service address, so jobs
                // from different services in one selection are each sent to the right server.
                // SkipJob is called synchronously, one job after another.
                AutomationAdminConsumer consumer = new AutomationAdminConsumer(job.AutomationAdminService);
                consumer.SkipJob(job.Id);
            }
        }

        /// <summary>
        /// Determine whether all the jobs given are in a state where they can be skipped.
        /// </summary>
        /// <param name="jobs"></param>
        /// <returns></returns>
        public bool AreAllJobsSkippable(IEnumerable<JobViewModel> jobs)
        {
            IEnumerable<JobViewModel> filteredJobs =
                jobs.Where(j => j.State.Equals(JobState.Pending));
            // Only jobs still in the Pending state may be skipped; one running or finished job in
            // the selection disables skipping for all of them, and an empty selection returns
            // false.
            return ((jobs.Count() == filteredJobs.Count()) && (jobs.Count() > 0));
        }

        /// <summary>
        /// Called when services refresh has completed.
        /// </summary>
        protected void OnRefreshServices()
        {
        }

        /// <summary>
        /// Called when the selected service refresh has completed.
        /// </summary>
        protected void OnRefreshSelectedService()
        {
        }
        #endregion // Controller Methods

        #region Private Methods th

        /// <summary>
        /// Reload the automation configuration from the config system.
        /// </summary>
        private void ReloadAutomationConfig()
        {
            // The lock keeps the services list from being replaced while RebuildProjectViewModels
            // reads it.
            lock (this._automationLock)
            {
                IAutomationServicesConfig automationConfig =
                    ConfigFactory.CreateAutomationServicesConfig(this._config.Project);
                this._automationServicesConfig = automationConfig.Services;
            }
        }

        /// <summary>
        /// Rebuild all the project view models from the config.
        /// </summary>
        private IEnumerable<ProjectViewModel> RebuildProjectViewModels()
        {
            // Exactly one project view model is produced, for the configured project, holding all
            // configured automation services.
            List<ProjectViewModel> newViewModels = new List<ProjectViewModel>();
            lock (this._automationLock)
            {
                newViewModels.Add(
                    new ProjectViewModel(
                        this._config.Project, 
                        true, 
                        this._automationServicesConfig)
                    ); 
            }
            return (newViewModels);
        }

        /// <summary>
        /// Rebuild all the job view models from the task status.
        /// </summary>
        private IEnumerable<JobViewModel> RebuildJobViewModels(Object parameter)
        {
            // A null parameter, which comes from having no selected service, yields an empty job
            // list.
            if (parameter == null)
            {
                return (new JobViewModel[0]);
            }

            Tuple<IEnumerable<TaskStatus>, IAutomationServiceConfig> state =
                (Tuple<IEnumerable<TaskStatus>, IAutomationServiceConfig>)parameter;
            List<JobViewModel> newViewModels = new List<JobViewModel>();

            Uri filebrowserUri = new Uri(String.Format("http://{0}", _config.CurrentStudio.PerforceSwarmServer));
            foreach (TaskStatus taskStatus in state.Item1)
            foreach (IJob job in taskStatus.Jobs)
            {
                // The service was captured on the calling thread before this task started, so a
                // later change of selection does not affect the view models built here.
                IAutomationServiceConfig sconfig =
                    state.Item2;
                newViewModels.Add(
                    new JobViewModel(sconfig, job, filebrowserUri, this._bugstarUsers, this.UseUTC)
                );
            }
            return (newViewModels);
        }

        /// <summary>
        /// Rebuild all the client view models from the client status.
        /// </summary>
        static private IEnumerable<ClientViewModel> RebuildClientViewModels(Object parameter)
        {
            // A null client status yields an empty list, so the client view is cleared rather than
            // left as it was.
            if (parameter == null)
            {
                return (new ClientViewModel[0]);
            }

            IEnumerable<WorkerStatus> statuses = (IEnumerable<WorkerStatus>)parameter;
            List<ClientViewModel> newViewModels = new List<ClientViewModel>();
            foreach (WorkerStatus status in statuses)
            {
                newViewModels.Add(new ClientViewModel(status));
            }

            return (newViewModels);
        }
        #endregion // Private Methods th

        #region Private Data Members

        /// <summary>
        /// The date and time that the last refresh took place on.
        /// </summary>
        private DateTime _refreshTimestamp;
        #endregion // Private Data Members

        #region Protected Data Members
        /// <summary>
        /// Configuration object.
        /// </summary>
        protected IConfig _config;

        /// <summary>
        /// Bugstar configuration object.
        /// </summary>
        protected IBugstarConfig _bugstarConfig;

        /// <summary>
        /// Unified collection of automation services associated with various studios.
        /// </summary>
        protected IEnumerable<IAutomationServiceConfig> _automationServicesConfig;

        /// <summary>
        /// Unified collection of users. (From bugstar)
        /// </summary>
        private IEnumerable<User> _bugstarUsers;

        /// <summary>
        /// Lock for modifying the automation configuration.
        /// </summary>
        private object _automationLock;
        #endregion // Protected Data Members
    }

} // LORVIVIO.Automation.ViewModel namespace
