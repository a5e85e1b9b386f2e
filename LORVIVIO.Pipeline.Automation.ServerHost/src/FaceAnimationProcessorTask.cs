/*
 * Watches submitted Perforce changelists and queues one job for each FBX file in any changelist
 * whose description carries the face animation build token. The constructor and every Update
 * reload settings from an XML file named after the task class. The settings in turn name a file
 * listing the locations to monitor. Each Update first drops jobs that completed longer ago than
 * the configured hours, then raises MaximumChangelist, then enqueues jobs and saves. CleanJob
 * removes entries from the shared m_Jobs collection under a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using P4API;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Platform;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.ServerHost.Services;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    internal class FaceAnimationProcessorTask : MonitoringTaskBase
    {
        #region Constants
        private static readonly String NAME = "Face Animation Processor";
        
        private static readonly String DESC = "Auto-implement face animation into FBX files.";
        
        private static readonly String PARAM_MONITOR_PATH_FILE = "Path Monitoring File";
                                
        private static readonly String PARAM_EMAIL_NOTIFICATIONS_FILE = "Notifications File";

        private static readonly String PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";

        #endregion // Constants

        #region Member Data
        private IProcessorCollection ProcessorCollection;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Delegates with a single empty-string location.
        /// </summary>
        public FaceAnimationProcessorTask(CommandOptions options)
            : this(new String[] { String.Empty }, options)
        {
        }

        public FaceAnimationProcessorTask(IEnumerable<String> locations, CommandOptions options)
            : base(NAME, DESC, CapabilityType.FaceAnimationProcessor, locations, options)
        {
            this.ProcessorCollection = new ProcessorCollection(this.Config);

            // Load our settings for the content tree monitoring and P4 connection
            String filename = GetSettingsFilename();
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            // Parameters must be loaded before LoadMonitoringLocations, which reads the
            // monitoring-file key from them.
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref parameters, false, false);
            this.Parameters = parameters;
            
            // Grab our monitoring locations
            LoadMonitoringLocations();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public override void Update()
        {
            // Clean historical jobs
            CleanJobs();

            // Read the XML file into our Parameters table.
            String filename = GetSettingsFilename();
            // A new dictionary replaces the old one on each update, so edits to the settings file
            // take effect without a restart and removed keys do not linger.
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref parameters, false, false);
            this.Parameters = parameters;

            // Now load the location to monitor from the monitoring file.
            LoadMonitoringLocations();

            IEnumerable<Changelist> newChangelists = GetSubmittedChangelists();
            if (newChangelists.Count() > 0)
            {
                // Taken over every fetched changelist, including those skipped below for lacking
                // the token; numbers 101, 105 and 103 give 105.
                this.MaximumChangelist = newChangelists.Max(changelist => changelist.Number);
            }

            foreach (Changelist changelist in newChangelists)
            {
                if (!BuildTokenHelper.HasBuildToken(this.Log, changelist.Description, BuildToken.FaceAnimation))
                    continue; // Should not be built.

                List<String> stats = new List<String>();
                foreach (String file in changelist.Files)
                {
                    // The lower-casing makes the extension match case-insensitive, so "Head.FBX"
                    // qualifies; every other file is ignored.
                    if (file.ToLower().EndsWith(".fbx"))
                    {
                        stats.Add(file);
                    }
                }

                FileMapping[] mappings = FileMapping.Create(P4, stats.ToArray());
                List<String> files = new List<String>();
                foreach (FileMapping mapping in mappings)
                {
                    // Each mapping becomes its own job holding exactly one depot file name.
                    files.Clear();
                    files.Add(mapping.DepotFilename);

                    // Create a new job for this path
                    Job job = new Job(this.Options.Branch, Role, files);
                    job.Trigger = new FilesTrigger(files);
                    EnqueueJob(job);
                }

                // Runs once per token-bearing changelist after its jobs are queued, even when it
                // contained no FBX files.
                Save();
            }
        }
        #endregion // Controller Methods

        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            base.JobCompleted(job, jobResults);
        }

        #region Notification Methods
        public override String GetNotificationDataFile()
        {
            return this.Config.Environment.Subst((String)Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]);
        }
        #endregion

        #region Private Methods
        private void CleanJobs()
        {
            // The cast needs the parameter stored as a boxed int, and the indexer throws if the
            // key is absent from the settings file. With 48 hours at 12:00 UTC, the cutoff is
            // 12:00 two days earlier.
            int hours = (int)Parameters[PARAM_HOURS_JOB];
            DateTime start = DateTime.UtcNow - TimeSpan.FromHours(hours);
            foreach (IJob job in Jobs)
            {
                // Completion is the processing start plus its duration; a job started at 10:00
                // that ran 30 minutes counts as completed at 10:30.
                DateTime completedAt = job.ProcessedAt + job.ProcessingTime;
                if (completedAt.IsEarlierThan(start))
                {
                    CleanJob(job);
                }
            }
        }

        private void CleanJob(IJob job)
        {
            lock (m_Jobs)
            {
                // Entries are matched by job ID, and only the first match is removed.
                IEnumerable<KeyValuePair<JobPriority, IJob>> jobs =
                    from j in m_Jobs
                    where j.Value.ID.Equals(job.ID)
                    select j;
                if (jobs.Count() > 0)
                    m_Jobs.Remove(jobs.First());
            }
            // Job files are cleaned outside the lock, after the entry is gone from the collection.
            FileTransferService.CleanJobFiles(this.Config, job, Log);
        }

        private String GetSettingsFilename()
        {
            // Resolves to, for example,
            // <ToolsConfig>/automation/tasks/FaceAnimationProcessorTask.xml; a subclass would read
            // a file named after itself.
            return System.IO.Path.Combine(Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", GetType().Name));
        }

        private void LoadMonitoringLocations()
        {
            (MonitoredPaths as List<String>).Clear();
            String filename = this.Config.Environment.Subst((String)Parameters[PARAM_MONITOR_PATH_FILE]);
            // The list was just cleared, so in practice this returns whenever the file is missing,
            // leaving nothing monitored.
            if (!System.IO.File.Exists(filename) && MonitoredPaths.Count() == 0)
            {
                // If the path doesnt exist and it isnt already monitoring any locations, send out a warning.
                Log.ErrorCtx(LORVIVIO.Pipeline.Automation.Common.Tasks.TaskBase.LOG_CTX, "Monitoring file does not exist ({0}).  Texture Processor task will not be monitoring any locations.", filename);
                return;
            }

            XDocument document = XDocument.Load(filename);
            List<String> depotMonitorPaths = new List<String>();
            // Every <location> element at any depth contributes its path attribute after branch
            // environment substitution; an element without that attribute makes pathAttr null and
            // throws.
            foreach (XElement element in document.Descendants("location"))
            {
                XAttribute pathAttr = element.Attribute("path");
                string folder = pathAttr.Value;
                depotMonitorPaths.Add(this.Options.Branch.Environment.Subst(folder));
            }

            // Locations are resolved through Perforce, and their depot names are what get
            // monitored.
            FileMapping[] mappings = FileMapping.Create(P4, depotMonitorPaths.ToArray());
            (MonitoredPaths as List<String>).AddRange(from fm in mappings select fm.DepotFilename);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
