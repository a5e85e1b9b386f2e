using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using P4API;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Automation.ServerHost.Services;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{

    public class FrameCaptureTask : MonitoringTaskBase
    {
        #region Properties and Associated Member Data

        /// <summary>
        /// Returns the dispatch scheme to be used by this task.
        /// </summary>
        public DispatchScheme DispatchScheme
        {
            get;
            set;
        }
                
        /// <summary>
        /// Date time indicating when the monitoring file was last modified
        /// </summary>
        private DateTime MonitoringFileLastModified
        {
            get;
            set;
        }
               
        #endregion // Properties and Associated Member Data

        #region Constants

        private static readonly String NAME = "Frame Capture";
        private static readonly String DESC = "Frame Capture monitoring task.";
        private static readonly String LOG_CTX = "Automation:FrameCaptureTask";
        private static readonly String PARAM_MONITOR_PATH_FILE = "Path Monitoring File";
        private static readonly String PARAM_EMAIL_NOTIFICATIONS_FILE = "Notifications File";
        private static readonly String PARAM_DISPATCH_SCHEME_FILE = "Dispatch Scheme File";
        private static readonly String PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";
        private static readonly String PARAM_HOURS_TO_KEEP_PENDING_JOBS = "Hours to Keep Pending Jobs";

        #endregion // Constants

        #region Construction Methods

        /// <summary>
        /// Constructor taking a Commandoptions structure for the configuration object
        /// </summary>
        public FrameCaptureTask(CommandOptions options)
            : this(new string[] { string.Empty }, options)
        {
        }

        /// <summary>
        /// Constructor taking an initial location and Commandoptions structure for the configuration object
        /// </summary>
        public FrameCaptureTask(IEnumerable<String> locations, CommandOptions options)
            : base(NAME, DESC, CapabilityType.DetectFrameCaptureData, locations, options)
        {
            // Load task parameters
            string paramFilename = GetSettingsFilename();
            // Settings are loaded from an XML file named after the runtime type, so a subclass
            // reads its own file.
            IDictionary<string, Object> parameters = new Dictionary<string, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(paramFilename, ref parameters);
            this.Parameters = parameters;
            this.MonitoringFileLastModified = DateTime.MinValue;

            // Monitoring locations are loaded here and then again at the start of every Update, so
            // edits to the monitoring file take effect without a restart.
            LoadMonitoringLocations();
        }

        #endregion // Construction Methods

        #region MonitoringTask Methods

        /// <summary>
        /// Updates the task, searches for new changelists  
        /// </summary>
        public override void Update()
        {
            LoadMonitoringLocations();
            IEnumerable<Changelist> changelists = GetSubmittedChangelists();
            // Count forces the changelist query to run. MaximumChangelist only moves forward when
            // at least one changelist came back, so an empty poll leaves it as it was.
            if (changelists.Count() > 0)
            {
                this.MaximumChangelist = changelists.Select((changelist) => changelist.Number).Max();
            }

            int jobCreated = 0;
            String monitoredPath = String.Empty;
            List<String> monitoredFilenames = null;
            IEnumerable<FileMapping> monitoredFileMappings = null;

            lock (m_Jobs)
            {
                foreach (Changelist changelist in changelists)
                {
                    Log.MessageCtx(LOG_CTX,
                        "Considering changelist #{0} submitted by '{1}' at {2}", changelist.Number,
                        changelist.Username, changelist.Time.ToString(), changelist.Files.Count());

                    if (changelist.Files.Count() == 0)
                    {
                        Log.WarningCtx(LOG_CTX, "Empty changelist {0}: {1}.  Ignoring.", changelist.Number, changelist.Description);
                        continue;
                    }

                    // Check the changes contain files in the monitor paths
                    monitoredFilenames = new List<String>();
                    // A file is counted once for every monitored path it falls under, so
                    // overlapping paths can add the same file more than once. The prefix test
                    // ignores case.
                    foreach (String path in MonitoredPaths)
                    {
                        monitoredPath = path;
                        monitoredFilenames.AddRange(
                            changelist.Files.Where(f => (f.ToLower().StartsWith(monitoredPath.ToLower()))));
                    }
                    // Changelists that touch no monitored path create no jobs and never reach
                    // Perforce mapping.
                    if (monitoredFilenames.Any())
                    {
                        monitoredFileMappings = FileMapping.Create(P4, monitoredFilenames.ToArray());
                        jobCreated += CreateJobsForChangelist(changelist, monitoredFileMappings);
                    }
                }
                // Job state is saved only when new jobs were added, and this happens inside the
                // lock so the saved state matches m_Jobs.
                if (jobCreated > 0)
                {
                    Log.MessageCtx(LOG_CTX, " ");
                    Log.MessageCtx(LOG_CTX, "**********************");
                    Log.MessageCtx(LOG_CTX, "* {0,5} Jobs Created *", jobCreated);
                    Log.MessageCtx(LOG_CTX, "**********************");
                    Log.MessageCtx(LOG_CTX, " ");
                    Save();
                }
            }
        }

        /// <summary>
        /// Gets the full path to the job management file.
        /// </summary>
        public String GetJobManagementFile()
        {
            return (Config.Environment.Subst((String)Parameters[PARAM_DISPATCH_SCHEME_FILE]));
        }

        /// <summary>
        /// Method to handle actions on job completion.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="jobResults"></param>
        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            IJob completedJob = job;
            Guid completedJobID = completedJob.ID;

            // It is important to propagate completion state to all jobs
            // that refer to a job that's just completed.  This is to 
            // enable processing of other jobs to continue that may have 
            // been clobbered due to the submission of a group of jobs.
            foreach (IJob dependantJob in Jobs.Where(j => (j.ConsumedByJobID == completedJobID)))
            {
                dependantJob.CompletedAt = completedJob.CompletedAt;
                dependantJob.ProcessedAt = completedJob.ProcessedAt;
                dependantJob.ProcessingTime = completedJob.ProcessingTime;
            }

            base.JobCompleted(job, jobResults);
        }

        /// <summary>
        /// Gets the full path to the email notifications file.
        /// </summary>
        public override String GetNotificationDataFile()
        {
            return Config.Environment.Subst((string)Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]);
        }

        /// <summary>
        /// Returns a suitable pending job for the given machine.
        /// </summary>
        /// <remarks>
        /// If there are no suitable pending jobs this will return null.
        /// </remarks>
        /// <param name="machinename">
        /// Name of the machine looking for a suitable pending job (hostname).
        /// </param>
        /// <returns>
        /// The next suitable IJob for the specified processor, or null.
        /// </returns>
        /// 
        public override IJob GetSuitableJob(String machinename)
        {
            // This locks Jobs, while Update, CleanJobs and CleanJob lock m_Jobs, so this does not
            // exclude them unless both refer to the same object. The machine name is ignored, and
            // the first pending job is handed to any caller.
            lock (Jobs)
            {
                return PendingJobs.FirstOrDefault();
            }
        }
        #endregion // IMonitoringTask Methods

        #region Private Methods

        private String GetSettingsFilename()
        {
            return (Path.Combine(Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", this.GetType().Name)));
        }

        private void LoadMonitoringLocations()
        {
            (MonitoredPaths as List<String>).Clear();

            String monitoringFilename =
                Config.Environment.Subst((String)Parameters[PARAM_MONITOR_PATH_FILE]);
            // After the clear above, MonitoredPaths is always empty here, so the error is logged
            // whenever the file is missing. The method then returns with no monitored paths.
            if (!File.Exists(monitoringFilename) && MonitoredPaths.Count() == 0)
            {
                Log.ErrorCtx(LOG_CTX,
                            "Monitoring file does not exist ({0}).  Asset builder task will not be monitoring any locations.",
                            monitoringFilename);
                return;
            }

            DateTime lastWriteTime = File.GetLastWriteTime(monitoringFilename);
            // Paths are logged only when the file's timestamp changes. The "modified" banner is
            // skipped on the first load, which is recognised by MinValue.
            bool logMonitoringPaths = (MonitoringFileLastModified != lastWriteTime);
            if (logMonitoringPaths && (MonitoringFileLastModified != DateTime.MinValue))
            {
                Log.MessageCtx(LOG_CTX, " ");
                Log.MessageCtx(LOG_CTX, "*** Monitoring paths may have been modified : {0} ***", monitoringFilename);
                Log.MessageCtx(LOG_CTX, " ");
            }
            MonitoringFileLastModified = lastWriteTime;

            XDocument xmlDoc = XDocument.Load(monitoringFilename);
            ICollection<String> depotPaths = new List<String>();

            // Create a list of monitored depot paths.
            foreach (XElement pathElem in xmlDoc.Descendants("location"))
            {
                // Every location element must have a path attribute; if one is missing, Value is
                // read from null and an exception is thrown.
                String path = pathElem.Attribute("path").Value;
                if (logMonitoringPaths)
                {
                    Log.MessageCtx(LOG_CTX, "Monitoring Path: {0}", path);
                }

                depotPaths.Add(path);
            }

            ISet<string> coreProjectExpandedPaths = new HashSet<string>();
            {
                ISet<string> branchesExpandedPaths = new HashSet<string>();
                foreach (String depotPath in depotPaths)
                {
                    // Perform $(branch) env subst
                    String branchName = this.Options.Branch.Name;
                    // A missing core branch is fatal and throws. A missing DLC branch, a few lines
                    // below, only logs a warning and skips that project.
                    if (!this.Options.CoreProject.Branches.ContainsKey(branchName))
                    {
                        throw (new ArgumentException(
                            String.Format("Core project does not have branch '{0}' defined.", branchName)));
                    }

                    // Replace branch path.
                    String corePath = this.Options.CoreProject.Branches[branchName].Environment.Subst(depotPath);
                    // Branch substitution runs first and then OS environment variables are
                    // expanded, and only for the core path. DLC paths get branch substitution
                    // alone.
                    corePath = System.Environment.ExpandEnvironmentVariables(corePath);
                    if (logMonitoringPaths)
                    {
                        Log.MessageCtx(LOG_CTX, "Core project evaluated monitoring path: {0}", corePath);
                    }

                    // Replace DLC paths (if they exist).
                    foreach (String projectName in Config.DLCProjects.Keys)
                    {
                        IProject project = Config.DLCProjects[projectName];
                        if (!project.Branches.ContainsKey(branchName))
                        {
                            Log.WarningCtx(LOG_CTX, "DLC project branch does not exist: {0}", branchName);
                            continue;
                        }

                        String dlcPath = project.Branches[branchName].Environment.Subst(depotPath);
                        if (logMonitoringPaths)
                        {
                            Log.MessageCtx(LOG_CTX, " - DLC project evaluated monitoring path: {0}", dlcPath);
                        }
                        branchesExpandedPaths.Add(dlcPath);
                    }

                    coreProjectExpandedPaths.Add(corePath);
                }

                // Combine core and branches environment-substituted paths and create P4 FileMappings.
                ICollection<String> paths = new List<String>();
                paths.AddRange(coreProjectExpandedPaths);
                paths.AddRange(branchesExpandedPaths);

                // Duplicates across core and DLC expansions are removed before the Perforce
                // mapping, so each depot path is resolved once.
                if (paths.Any())
                {
                    FileMapping[] fms = FileMapping.Create(P4, paths.Distinct().ToArray());
                    (MonitoredPaths as List<String>).AddRange(fms.Select((fm) => fm.DepotFilename.Replace("/...", String.Empty)));
                }
                else
                {
                    Log.ErrorCtx(LOG_CTX,
                                "There are no monitoring locations, please examine your monitoring file {0}",
                                monitoringFilename);
                }
            }
        }

        /// <summary>
        /// Clean all the jobs whose self reporting date is older that Hours_Job constant, remove the from the task colleciton
        /// and remove them from the job results collection.
        /// </summary>
        private void CleanJobs()
        {
            int maxCompletedHours = (int)Parameters[PARAM_HOURS_JOB];
            int maxWaitingHours = (int)Parameters[PARAM_HOURS_TO_KEEP_PENDING_JOBS];

            // Cutoffs are computed once in UTC before taking the lock. With 48 hours to keep
            // completed jobs, anything that finished more than 48 hours before now is removed.
            // Both parameters are unboxed straight to int, so the settings file has to store them
            // as integers or the cast throws.
            DateTime maxDateTimeCompleted = (DateTime.UtcNow - TimeSpan.FromHours(maxCompletedHours));
            DateTime maxDateTimeWaiting = (DateTime.UtcNow - TimeSpan.FromHours(maxWaitingHours));

            lock (m_Jobs)
            {
                // Iterate thought all the jobs and clean the ones that have been completed for more than Hour_Job
                DateTime completedDateTime;
                foreach (IJob job in this.Jobs)
                {
                    // A job counts as finished at ProcessedAt plus ProcessingTime. For example,
                    // processed at 10:00 with a processing time of 30 minutes gives 10:30, and
                    // that is the value compared against the completed-jobs cutoff.
                    completedDateTime = (job.ProcessedAt + job.ProcessingTime);
                    if (completedDateTime.IsEarlierThan(maxDateTimeCompleted))
                    {
                        this.CleanJob(job);
                    }

                    // Any jobs that have been sitting waiting for a long time are to be overwritten.
                    if ((JobState.Pending == job.State) && (job.CreatedAt.IsEarlierThan(maxDateTimeWaiting)))
                    {
                        Log.WarningCtx(LOG_CTX, "A Job {0} was found to be in state pending for more than {1} hours. It has been cleaned.", job.ID, maxWaitingHours);
                        this.CleanJob(job);
                    }
                }

                // Create a quick lookup of the current jobs and extract all the job ids
                SortedSet<Guid> jobIDs = new SortedSet<Guid>(Jobs.Select((job) => job.ID));

                // Iterate through the whole job results collection and removed all the ones that don't have a matching job ID
                lock (m_JobResults)
                {
                    // Collected into an array first because removing from m_JobResults while the
                    // Where query is still enumerating it would invalidate the enumeration.
                    IJobResult[] jobResultsToDelete = m_JobResults.Where(jobResult => !jobIDs.Contains(jobResult.JobId)).ToArray();
                    foreach (IJobResult jobResult in jobResultsToDelete)
                    {
                        m_JobResults.Remove(jobResult);
                    }
                }
            } 
        }

        /// <summary>
        /// Clean a job, remove it from the task collection and delete the job files.
        /// </summary>
        /// <param name="job"></param>
        private void CleanJob(IJob job)
        {
            IEnumerable<KeyValuePair<JobPriority, IJob>> pendingJobs;
            lock (m_Jobs)
            {
                // The query is lazy, so it runs again for Count and again for First. Both happen
                // inside the lock so the collection cannot change in between. Only the first
                // matching entry is removed.
                pendingJobs = m_Jobs.Where(j => (j.Value.ID.Equals(job.ID)));
                if (pendingJobs.Count() > 0)
                    m_Jobs.Remove(pendingJobs.First());
            }
            // Job files are deleted outside the lock, so file I/O does not hold up other users of
            // m_Jobs.
            FileTransferService.CleanJobFiles(this.Config, job, this.Log);
        }

        /// <param name="changelist"></param>
        /// <param name="changeListFileMappings"></param>
        private int CreateJobsForChangelist(Changelist changelist,
            IEnumerable<FileMapping> changeListFileMappings)
        {
            int jobsCreated = 0;

            if (!changeListFileMappings.Any())
            {
                Log.ErrorCtx(LOG_CTX, "No files in changelist : this is unexpected.");
                return 0;
            }

            // Create the job
            ICollection<String> changeListFilenames = new List<String>();
            changeListFileMappings.ForEach(fm => changeListFilenames.Add(fm.DepotFilename));

            // Only the first token of each kind is used, and a null or empty token list is treated
            // as no token.
            ICollection<String> tokens =
                BuildTokenHelper.GetBuildTokens(Log, changelist.Description, BuildToken.ERRCAPBUILD);
            String errCapToken = String.Empty;
            if ((null != tokens) && tokens.Any())
            {
                errCapToken = tokens.First();
            }

            ICollection<String> gameTokens =
                BuildTokenHelper.GetBuildTokens(Log, changelist.Description, BuildToken.GAMEARGS);
            String gameArgsToken = String.Empty;
            if ((null != gameTokens) && gameTokens.Any())
            {
                gameArgsToken = gameTokens.First();
            }

            // A job is created only when the description carries an error-capture token. Game
            // arguments are optional and default to an empty string. At most one job is created
            // per changelist.
            if (!String.IsNullOrEmpty(errCapToken))
            {
                EnqueueJob(new FrameCaptureJob(
                    this.Options.Branch,
                    changelist,
                    errCapToken,
                    changeListFilenames,
                    gameArgsToken,
                    MonitoredPaths));
                jobsCreated++;
            }
            
            return (jobsCreated);
        }

        #endregion // Private Methods

    } // FrameCaptureTask

} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
