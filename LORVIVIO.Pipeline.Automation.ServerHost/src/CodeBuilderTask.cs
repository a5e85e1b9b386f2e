/*
 * Watches source control for submitted changelists and turns them into code build jobs. When an
 * update finds new changelists, it takes the highest-numbered one and creates one CodeBuilderJob
 * per Job element in a job definition XML, each triggered by that changelist's files against the
 * monitored paths. When no changelists arrive, it waits until every tracked job has left Pending
 * and Processing, then logs how many succeeded and failed and forgets them. Each update first
 * reloads monitored paths when the monitoring XML has a newer write time, and reloads dispatch
 * data under a lock. It then removes finished jobs older than a configured number of hours. All
 * settings come from an XML file named after the task type, loaded once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using AG = LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Platform;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Pipeline.Automation.Common;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    internal class CodeBuilderTask : MonitoringTaskBase, IMonitoringTask
    {
        #region Constants
        private static readonly String NAME = "Code Builder Task";
        private static readonly String DESC = "Code building task.";
        private static readonly String LOG_CTX = "Code Builder Task";

        /// <summary>
        /// Keys into Parameters; the values are cast to String, bool or int where they are used, so
        /// the settings XML must store them with those types.
        /// </summary>
        private static readonly String PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";
        private static readonly String PARAM_EMAIL_NOTIFICATIONS_FILE = "Notifications File";
        private static readonly String PARAM_MONITOR_PATH_FILE = "Path Monitoring File";
        private static readonly String PARAM_JOB_DEFINITION_FILE = "JobDef Build Combinations";
        private static readonly String PARAM_DISPATCH_SCHEME_FILE = "Dispatch Scheme File";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Holds the settings loaded in the constructor; reading a key that is absent through the
        /// indexer throws KeyNotFoundException, so only the sync dispatch, job definition and
        /// dispatch scheme keys are optional.
        /// </summary>
        private IDictionary<string, Object> Parameters
        {
            get;
            set;
        }
        /// <summary>
        /// Jobs created by this task in the current build pass; Update clears the list only once
        /// none of them is Pending or Processing.
        /// </summary>
        private List<IJob> CodeBuilderJobs
        {
            get;
            set;
        }
        public DispatchScheme DispatchScheme
        {
            get;
            set;
        }
        /// <summary>
        /// UTC write time of the monitoring file last loaded; starting at MinValue makes the first
        /// existing file always load.
        /// </summary>
        private DateTime m_LastMonitoringFileWriteTime
        {
            get;
            set;
        }
        public static HashSet<String> BuildConfigurations
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public CodeBuilderTask(IEnumerable<string> locations, CommandOptions options)
            : base(NAME, DESC, AG.CapabilityType.BuildCode, locations, options)
        {
            this.CodeBuilderJobs = new List<IJob>();

            // For example, ToolsConfig/automation/tasks/CodeBuilderTask.xml, since the name comes
            // from GetType().Name.
            String settingsFilename = GetSettingsFilename();
            this.m_LastMonitoringFileWriteTime = DateTime.MinValue;
            IDictionary<String, Object> parameters = new Dictionary<string, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(settingsFilename, ref parameters);
            this.Parameters = parameters;

            // Must follow the assignment of Parameters, because GetJobManagementFile reads them;
            // it passes null when no dispatch scheme file is configured.
            this.DispatchScheme = new DispatchScheme(base.Config, options, base.Log, GetJobManagementFile());
        }
        #endregion // Constructor(s)

        #region Task Entry Point.
        public override void Update()
        {
            LoadMonitoringLocations();

            bool useSyncDispatch;
            // Locking the shared DispatchScheme instance keeps this reload from interleaving with
            // other code that locks the same object.
            lock (DispatchScheme)
            {
                // Sync dispatch is on only when the key exists and its stored value is true.
                useSyncDispatch = this.Parameters.ContainsKey(TaskBase.PARAM_SYNC_DISPATCH) &&
                    (bool)this.Parameters[TaskBase.PARAM_SYNC_DISPATCH];
                this.DispatchScheme.LoadDispatchData(this.GetJobManagementFile(), base.Options, useSyncDispatch);
            }

            // Using the set of file changes since last update, and the file monitoring, determine 
            // whether we should be generating any code build jobs.
            // Generate jobs if we have file changes.
            IEnumerable<Changelist> submittedChangelists = base.GetSubmittedChangelists();
            if (submittedChangelists.Count() > 0)
            {
                using (P4 p4 = Options.Config.Project.SCMConnect())
                {
                    // Set our maximum changelist number to track.
                    base.MaximumChangelist = submittedChangelists.Max(changelist => changelist.Number);
                    Changelist maximumChangeList = submittedChangelists.Where(changelist => changelist.Number == base.MaximumChangelist).First();

                    Log.MessageCtx(LOG_CTX, "Packaging code submission up to Change {0}.  Containing {1} changes.",
                        base.MaximumChangelist, submittedChangelists.ToList().Count());

                    // Create our additional job definitions.  We wait to sync the tools directory - then we load another
                    // job XML to merge (and enqueue).
                    bool jobsGenerated = GenerateJobsFromMonitoring(maximumChangeList, 
                        maximumChangeList.Files, base.MonitoredPaths);
                    // Returning here also skips CleanJobs for this update.
                    if (!jobsGenerated)
                    {
                        Log.ErrorCtx(LOG_CTX, "Error creating jobs from monitoring paths.");
                        return;
                    }
                }
            }
            else
            {
                // Only cleanup when all jobs have finished processing builders.
                int jobsRemaining = CodeBuilderJobs.Where(x => x.State == JobState.Pending || x.State == JobState.Processing).Count();
                // Zero means the pass is over: either no jobs were created or all have reached a
                // final state.
                if (0 == jobsRemaining)
                {
                    // We're finished.
                    int successfulJobs = CodeBuilderJobs.Where(job => JobState.Completed == job.State).Count();
                    // Anything not Completed counts as failed, Abandoned included; 5 tracked jobs
                    // with 3 Completed log 3 succeeded and 2 failed.
                    int failedJobs = CodeBuilderJobs.Count() - successfulJobs;

                    Log.MessageCtx(LOG_CTX, "Code building pass completed.  " +
                        successfulJobs + " succeeded.  " + failedJobs + " failed.");

                    // Clear our CodeBuilder Jobs collection.
                    CodeBuilderJobs.Clear();
                }
                else
                {
                    Log.MessageCtx(LOG_CTX, "{0} jobs remaining to be processed.", jobsRemaining);
                }
            }

            // Cleanup old jobs.
            CleanJobs();
        }
        #endregion // Task Entry Point.

        #region JobBuilder Generation
        /// <summary>
        /// Returns false only when the job definition key is missing; a missing or malformed
        /// definition file makes XDocument.Load throw instead.
        /// </summary>
        private bool GenerateJobsFromMonitoring(Changelist CL, IEnumerable<String> files, IEnumerable<String> monitoringPaths)
        {
            if (Parameters.ContainsKey(PARAM_JOB_DEFINITION_FILE))
            {
                String buildJobFilename = Config.Environment.Subst((String)Parameters[PARAM_JOB_DEFINITION_FILE]);
                XDocument jobDefDocument = XDocument.Load(buildJobFilename);
                IEnumerable<XElement> xmlJobs = jobDefDocument.Descendants("Job");

                // Append wildcards to our monitoring paths
                monitoringPaths = monitoringPaths.Select(f => f + "/...").ToList();

                // The paths were given a Perforce recursive wildcard above, e.g. //depot/code
                // becomes //depot/code/..., which restores the suffix LoadMonitoringLocations
                // strips; ToList makes this happen once rather than per job.
                xmlJobs.ForEach(xmlJob =>
                {
                    CodeBuilderJob codeBuilderJob = new CodeBuilderJob(xmlJob, CapabilityType.BuildCode, Options.Branch);
                    // Every job shares the same changelist, file list and wildcard paths; only the
                    // XML element differs.
                    codeBuilderJob.Trigger = new ChangelistTrigger(CL, files, monitoringPaths, Guid.Empty);
                    this.CodeBuilderJobs.Add(codeBuilderJob);

                    // Added to CodeBuilderJobs before enqueueing so the completion counts in
                    // Update include it.
                    this.EnqueueJob(codeBuilderJob);
                });
            }
            else
            {
                Log.ErrorCtx(LOG_CTX, "Missing CodeBuildMonitoring_Combinations.xml. Refresh your tools directory.");
                return false;
            }
            return true;
        }
        #endregion // JobBuilder Generation

        #region Lifecycle Methods
        private void LoadMonitoringLocations()
        {
            // Grab monitoring.xml path specified from the setting file
            string monitoringFile = Config.Environment.Subst((string)this.Parameters[PARAM_MONITOR_PATH_FILE]);

            // This is only a warning, and the load stops with no locations monitored.
            if (!File.Exists(monitoringFile) && MonitoredPaths.Count() == 0)
            {
                // Unless we've previously loaded monitoring data, this is an error.
                Log.WarningCtx(LOG_CTX, "Monitoring file does not exist ({0}).  " +
                    "Code builder task will not be monitoring any locations.", monitoringFile);
                // Gives up only when the file is missing and no paths are held yet.
                return;
            }

            // Only update our montoring locations if there have been changes.
            if (this.m_LastMonitoringFileWriteTime < File.GetLastWriteTimeUtc(monitoringFile))
            {
                ((List<String>)base.MonitoredPaths).Clear();

                // Update our last write time.
                this.m_LastMonitoringFileWriteTime = File.GetLastWriteTimeUtc(monitoringFile);
                // The write time is stored before parsing, and the whole list is rebuilt only when
                // the file is newer than the last load.
                XDocument monitoringXml = XDocument.Load(monitoringFile);
                List<String> monitoredLocations = new List<string>();
                // Convert locations[in the xml file] to branch agnostic locations.
                foreach (XElement pathElem in monitoringXml.Descendants("location"))
                {
                    // Each location element needs a path attribute; without one, Attribute returns
                    // null and .Value throws.
                    string path = pathElem.Attribute("path").Value;
                    monitoredLocations.Add(Options.Branch.Environment.Subst(path));
                }

                foreach (String location in monitoredLocations)
                {
                    Log.MessageCtx(LOG_CTX, "Trying to monitor: {0}", location);
                }

                // Maps the locations through Perforce to depot names and strips "/..." so stored
                // entries are directories, e.g. //depot/src/... becomes //depot/src; the casts
                // require MonitoredPaths to be a List<String>.
                FileMapping[] fileMappings = FileMapping.Create(P4, monitoredLocations.ToArray());
                ((List<String>)base.MonitoredPaths).AddRange(fileMappings.Select(fm => fm.DepotFilename.Replace("/...", "")));

                foreach (String location in base.MonitoredPaths)
                {
                    Log.MessageCtx(LOG_CTX, "Parsed trying to monitor: {0}", location);
                }
            }
        }

        /// <summary>
        /// Sent when a Job has completed processing.
        /// </summary>
        /// <param name="job">Job completed.</param>
        /// <param name="jobResults">Job results.</param>
        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            // Base handling runs first; the state is then copied onto this task's entry in
            // base.Jobs.
            base.JobCompleted(job, jobResults);

            // Update our jobbuilder job data.
            try
            {
                // Single throws InvalidOperationException when no job, or more than one job, has
                // this ID; that case is caught and logged below.
                IJob internalJob = base.Jobs.Single(j => j.ID == job.ID);
                internalJob.State = job.State;
            }
            catch (InvalidOperationException ex)
            {
                Log.ErrorCtx(LOG_CTX, "Unable to find job that got results for.");
            }
            finally
            {
                Log.DebugCtx(LOG_CTX, "Job list null, but got job results.");
            }
        }
        /// <summary>
        /// Cutoff is now minus the configured hours; with 24 hours, a finished job that started 30
        /// hours ago and ran 2 hours ended 28 hours ago, so it is cleaned.
        /// </summary>
        public void CleanJobs()
        {
            int hours = (int)this.Parameters[PARAM_HOURS_JOB];
            DateTime now = DateTime.UtcNow;
            DateTime cutoffTime = (now - TimeSpan.FromHours(hours));

            IEnumerable<IJob> jobsToClean = base.Jobs.Where(j => JobState.Completed == j.State
                || JobState.Abandoned == j.State || JobState.Failed == j.State);

            foreach (IJob job in jobsToClean)
            {
                // The end time is the start time plus the processing duration; only Completed,
                // Abandoned and Failed jobs reach this check.
                DateTime processedDate = job.ProcessedAt + job.ProcessingTime;
                if (processedDate.IsEarlierThan(cutoffTime))
                {
                    this.CleanJob(job);
                }
            }
        }
        /// <summary>
        /// Returns null for any machine name.
        /// </summary>
        public override IJob GetSuitableJob(string machinename)
        {
            return null;
        }

        /// <summary>
        /// Cleans job files if they exist.
        /// </summary>
        private void CleanJob(IJob job)
        {
            // Queue entries are priority/job pairs, so the entry is matched by job ID and only the
            // first match is removed.
            lock (m_Jobs)
            {
                // Remove the job out of the queue.
                IEnumerable<KeyValuePair<JobPriority, IJob>> jobQueueEntries = m_Jobs.Where(j => j.Value.ID.Equals(job.ID));
                if (jobQueueEntries.Count() > 0)
                    m_Jobs.Remove(jobQueueEntries.First());
            }


            // Clean the files.
            LORVIVIO.Pipeline.Automation.ServerHost.Services.FileTransferService.CleanJobFiles(Config, job, Log);
        }
        #endregion // Lifecycle Methods

        #region Settings File
        private String GetSettingsFilename()
        {
            return Path.Combine(Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", GetType().Name));
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Retrieve the CodeBuilder Notifications File from the
        /// studio wide settings file.
        /// </summary>
        public override string GetNotificationDataFile()
        {
            // Throws if the notifications key is absent from the settings.
            return this.Config.Environment.Subst((string)this.Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]);
        }

        /// <summary>
        /// Returns null when no dispatch scheme file is configured; otherwise the path after
        /// environment substitution.
        /// </summary>
        public String GetJobManagementFile()
        {
            if (this.Parameters.ContainsKey(PARAM_DISPATCH_SCHEME_FILE))
            {
                return this.Config.Environment.Subst((String)this.Parameters[PARAM_DISPATCH_SCHEME_FILE]);
            }
            return null;
        }
        #endregion // Helper Methods
    } // CodeBuilderTask
}
