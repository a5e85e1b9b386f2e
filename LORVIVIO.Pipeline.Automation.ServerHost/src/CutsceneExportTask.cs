/*
 * Watches submitted changelists and starts a cutscene export job for each one whose description
 * carries the cutscene build token. Each job is either sent to a remote automation service at a
 * configured URI or enqueued locally under this task's role. The constructor loads settings from
 * an XML file named after the task type, reads the optional remote flag and URI, and then loads
 * monitored paths once from a monitoring XML mapped through Perforce. CleanJobs and CleanJob
 * remove jobs older than a configured number of hours from the queue and delete their files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Xml.Linq;
using AG = LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    internal class CutsceneExportTask : MonitoringTaskBase
    {
        #region Constants

        private static readonly String NAME = "Cutscene Auto-Export";
        private static readonly String DESC = "Auto-exporting monitoring task.";

        // Various parameter xml settings.
        private static readonly String PARAM_MONITOR_PATH_FILE = "Path Monitoring File";
        private static readonly String PARAM_EMAIL_NOTIFICATIONS_FILE = "Notifications File";
        private static readonly String PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";
        /// <summary>
        /// When this flag is true, the URI parameter must also be present and well formed, because
        /// the constructor passes it straight to new Uri.
        /// </summary>
        private static readonly String PARAM_ENQUEUE_JOB_REMOTELY = "Enqueue Job Remotely";
        private static readonly String PARAM_NETWORK_URI = "Cutscene Export Network URI";
        #endregion // Constants

        #region Member Data
        private IProcessorCollection ProcessorCollection;
        /// <summary>
        /// Separate log passed to file cleanup in CleanJob; other messages go to the base Log.
        /// </summary>
        private IUniversalLog TaskLog;
        /// <summary>
        /// Stays false when the settings omit the key, so jobs are enqueued locally by default.
        /// </summary>
        private bool EnqueueJobRemotely;
        /// <summary>
        /// Created only when EnqueueJobRemotely is true; Update uses it only in that case.
        /// </summary>
        private AutomationServiceConsumer AutomationConsumer;
        private String CutsceneExportNetworkUri;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Delegates with an empty location list.
        /// </summary>
        public CutsceneExportTask(CommandOptions options)
            : this(new String[]{}, options)
        {
        }
        
        public CutsceneExportTask(IEnumerable<string> locations, CommandOptions options)
            : base(NAME, DESC, LORVIVIO.Pipeline.Automation.Common.CapabilityType.CreateCutscenes, locations, options)
        {
            this.ProcessorCollection = new ProcessorCollection(Config);
            this.TaskLog = LogFactory.CreateUniversalLog("CutsceneExportTask");

            String settingsFilename = this.GetSettingsFilename();
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(settingsFilename, ref parameters);
            // Must be set before the reads below and before LoadMonitoringLocations, which reads
            // the monitoring file key.
            Parameters = parameters;
            
            if (this.Parameters.ContainsKey(CutsceneExportTask.PARAM_NETWORK_URI))
                this.CutsceneExportNetworkUri = (String) Parameters[CutsceneExportTask.PARAM_NETWORK_URI];
            if (this.Parameters.ContainsKey(CutsceneExportTask.PARAM_ENQUEUE_JOB_REMOTELY))
                this.EnqueueJobRemotely = (bool)Parameters[CutsceneExportTask.PARAM_ENQUEUE_JOB_REMOTELY];

            if (this.EnqueueJobRemotely)
            {
                // Throws ArgumentNullException if the URI key was absent, or UriFormatException if
                // the string is malformed.
                Uri uri = new Uri(this.CutsceneExportNetworkUri);
                this.AutomationConsumer = new AutomationServiceConsumer(uri);
            }

            // Monitored paths are loaded only here, not on each Update.
            this.LoadMonitoringLocations();
        }
        #endregion // Constructor(s)

        #region Task Entry Point
        public override void Update()
        {
            // Using the set of file changes since last update, and the file monitoring, determine 
            // whether we should be generating any exports.
            IEnumerable<Changelist> submittedChangelists = this.GetSubmittedChangelists();
            // MaximumChangelist takes the first changelist in the sequence, the newest, as
            // GetSubmittedChangelists lists them newest first.
            if (submittedChangelists.Count() > 0)
            {
                // Update the maximum changelist being processed
                this.MaximumChangelist = submittedChangelists.First().Number;
            }

            // Every changelist in the batch is checked, not only the newest; with three
            // changelists of which two carry the token, two jobs are created.
            IBranch branch = this.Options.Branch;
            foreach (Changelist changelist in submittedChangelists)
            {
                if (BuildTokenHelper.HasBuildToken(this.Log, changelist.Description, BuildToken.Cutscene))
                {
                    // The trigger carries only the changelist, with no file or path filter.
                    ChangelistTrigger trigger = new ChangelistTrigger(changelist, Guid.Empty);

                    if (EnqueueJobRemotely)
                    {
                        // Remote jobs use the CutsceneExport capability, while local jobs use this
                        // task's Role, which the constructor sets to CreateCutscenes.
                        Job cutsceneExportJob = new Job(branch, AG.CapabilityType.CutsceneExport, trigger, null, null, null);
                        try
                        {
                            // On failure the error is logged, the job is dropped and the loop
                            // moves on to the next changelist.
                            this.AutomationConsumer.EnqueueJob(cutsceneExportJob);
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorCtx(TaskBase.LOG_CTX, "Could not enqueue job onto the automation consumer. Job will not run");
                        }
                    }
                    else
                    {
                        Job cutsceneExportJob = new Job(branch, this.Role, trigger, null, null, null);
                        this.EnqueueJob(cutsceneExportJob);
                    }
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
            // Adds nothing to the base handling.
            base.JobCompleted(job, jobResults);
        }
        #endregion

        #region Task IF
        /// <summary>
        /// Retrieve the notification file for the task from the configuration settings file
        /// </summary>
        public override String GetNotificationDataFile()
        {
            // Throws if the notifications key is absent from the settings.
            return Config.Environment.Subst((String)this.Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]);
        }
        #endregion // Task IF

        #region Job Management
        /// <summary>
        /// Considers every job in base.Jobs whatever its state; with 24 hours, a job that started
        /// 30 hours ago and ran 2 hours is cleaned.
        /// </summary>
        private void CleanJobs()
        {
            int hours = (int)this.Parameters[PARAM_HOURS_JOB];
            DateTime now = DateTime.UtcNow;
            DateTime cutoffTime = (now - TimeSpan.FromHours(hours));

            foreach (IJob job in base.Jobs)
            {
                DateTime processedDate = job.ProcessedAt + job.ProcessingTime;
                if (processedDate.IsEarlierThan(cutoffTime))
                {
                    this.CleanJob(job);
                }
            }
        }

        /// <summary>
        /// Cleans job files if they exist.
        /// </summary>
        /// <param name="job">Job data.</param>
        private void CleanJob(IJob job)
        {
            // Queue entries are priority/job pairs matched by job ID; only the first match is
            // removed.
            lock (m_Jobs)
            {
                // Remove the job out of the queue.
                IEnumerable<KeyValuePair<JobPriority, IJob>> jobQueueEntries = m_Jobs.Where(j => j.Value.ID.Equals(job.ID));
                if (jobQueueEntries.Count() > 0)
                    m_Jobs.Remove(jobQueueEntries.First());
            }

            // Clean the files.
            LORVIVIO.Pipeline.Automation.ServerHost.Services.FileTransferService.CleanJobFiles(Config, job, this.TaskLog);
        }
        #endregion // Job Management
        #region Parameters File
        private String GetSettingsFilename()
        {
            // For example, ToolsConfig/automation/tasks/CutsceneExportTask.xml.
            return System.IO.Path.Combine(Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", GetType().Name));
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Load the monitored locations and assignes them to the monitored paths listing
        /// </summary>
        private void LoadMonitoringLocations()
        {
            // Throws if the monitoring file key is absent from the settings.
            String monitoringFile = Config.Environment.Subst((String)this.Parameters[PARAM_MONITOR_PATH_FILE]);
            // This is logged as an error, and loading is skipped when the file is missing.
            if (!File.Exists(monitoringFile) && MonitoredPaths.Count() == 0)
            {
                // Unless we've previously loaded monitoring data, this is an error.
                Log.ErrorCtx(TaskBase.LOG_CTX, "Monitoring file does not exist ({0}).  " +
                    "Cutscene Export task will not be monitoring any locations.", monitoringFile);
            }
            // A missing file always ends the load, so any paths already held stay in place; the
            // error above is logged only when none are held.
            if (!File.Exists(monitoringFile))
                return;

            ((List<String>)base.MonitoredPaths).Clear();
            // When the file exists, the list is rebuilt on every call without any write time
            // check.
            XDocument monitoringXml = XDocument.Load(monitoringFile);
            List<String> monitoredLocations = new List<string>();
            // Convert locations[in the xml file] to branch agnostic locations.
            foreach (XElement pathElem in monitoringXml.Descendants("location"))
            {
                // Each location element needs a path attribute; without one, .Value throws.
                string path = pathElem.Attribute("path").Value;
                monitoredLocations.Add(this.Options.Branch.Environment.Subst(path));
            }
            // Depot names are stored as Perforce returns them, so any "/..." wildcard suffix is
            // kept; the casts require MonitoredPaths to be a List<String>.
            FileMapping[] fileMappings = FileMapping.Create(P4, monitoredLocations.ToArray());
            ((List<String>)base.MonitoredPaths).AddRange(fileMappings.Select(fm => fm.DepotFilename));
        }
        #endregion
    }
}
