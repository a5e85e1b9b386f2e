/*
 * Runs as a monitoring task that hands out file-triggered jobs, prunes finished jobs and their
 * results, and keeps its settings and monitored depot paths current. Construction loads the
 * parameter dictionary from a per-type XML settings file and then reads the monitoring file those
 * parameters name; that order matters because the monitoring step takes its file path from the
 * parameters. Each Update first prunes jobs with the parameters already loaded and then reloads
 * the settings, so edits take effect on the next cycle. Monitored paths are read only during
 * construction. They are expanded through the core project's branch environment and resolved to
 * depot filenames through Perforce.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Automation.ServerHost.Services;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{

    /// <summary>
    /// Cutscene Scripter
    /// </summary>
    internal class CutsceneScripterTask : MonitoringTaskBase
    {
        #region Constants

        private static readonly string NAME = "Cutscene Scripter";
        private static readonly string DESC = "Cutscene Scripter monitoring task.";
        private static readonly String LOG_CTX = "Automation:CutsceneScripterTask";

        /// <summary>
        /// These are keys looked up in the Parameters dictionary that the settings XML supplies:
        /// the monitoring file path, the notification file path and the retention period in hours;
        /// each lookup casts the stored value, so the file has to provide matching types.
        /// </summary>
        private static readonly String PARAM_MONITOR_PATH_FILE = "Path Monitoring File";
        private static readonly String PARAM_EMAIL_NOTIFICATIONS_FILE = "Notifications File";
        private static readonly String PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";
        private static readonly String PARAM_MONITOR = "Monitor";

        #endregion // Constants

        #region Properties

        public DispatchScheme DispatchScheme { get; set; }

        /// <summary>
        /// The monitoring xml file last modification date
        /// </summary>
        private DateTime MonitoringFileLastModified { get; set; }

        #endregion // Properties

        #region Constructor(s)

        public CutsceneScripterTask(CommandOptions options)
            : this(new String[] { String.Empty }, options)
        {
        }

        public CutsceneScripterTask(IEnumerable<String> locations, CommandOptions options)
            : base(NAME, DESC, CapabilityType.IvAddDefinesTask, locations, options)
        {

            // Parameters must be filled before LoadMonitoringLocations runs, because that method
            // reads the monitoring file path from them.
            string settingsFilename = GetSettingsFilename();
            IDictionary<string, dynamic> paramsDict = new Dictionary<string, dynamic>();
            LORVIVIO.Base.Xml.Parameters.Load(settingsFilename, ref paramsDict, false, false);
            this.Parameters = paramsDict;

            // MinValue marks that the monitoring file has not been read yet; this suppresses the
            // "may have been modified" banner on the first load while every path is still logged.
            this.MonitoringFileLastModified = DateTime.MinValue;
            LoadMonitoringLocations();
        }

        #endregion // Constructor(s)

        #region Overridden methods

        /// <summary>
        /// Display the status of this task.
        /// </summary>
        public override void Update()
        {
            // Pruning uses the parameters loaded by the constructor or the previous Update, so a
            // changed retention value applies from the next call.
            CleanJobs();

            // Load the settings.

            string settingsFilename = GetSettingsFilename();
            IDictionary<string, dynamic> paramsDict = new Dictionary<string, dynamic>();
            LORVIVIO.Base.Xml.Parameters.Load(settingsFilename, ref paramsDict, false, false);
            this.Parameters = paramsDict;
        }

        /// <summary>
        /// Define the notification data file for EmailNotification thread
        /// </summary>
        /// <returns></returns>
        public override string GetNotificationDataFile()
        {
            // Environment variables in the configured path are expanded through the config
            // environment before the path is returned.
            return (Config.Environment.Subst((String)Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]));
        }

        /// <summary>
        /// Returns the first pending job whose trigger is a FilesTrigger, because the loop returns
        /// on its first item. It returns null when the base check rejects the machine or no such
        /// job is pending; the snapshot is taken while holding the job lock.
        /// </summary>
        public override IJob GetSuitableJob(String machinename)
        {
            if (!CanGetSuitableJob(machinename))
                return null;

            lock (m_Jobs)
            {
                foreach (IJob job in PendingJobs.Where(j => (j.Trigger is FilesTrigger)).ToList())
                {
                    return job;
                }
            }
            return null;
        }

        public String GetJobManagementFile()
        {
            return String.Empty;
        }

        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            base.JobCompleted(job, jobResults);
        }

        #endregion // Overridden methods

        #region Private Methods

        /// <summary>
        /// Removes jobs that are older than the total number of hours
        /// </summary>
        private void CleanJobs()
        {
            // Worked example: with 48 hours and the current time at noon, expiryDate is noon two
            // days earlier; a job processed at 10:00 that day that took one hour ends at 11:00,
            // which is earlier, so it is removed.
            int hours = (int)Parameters[PARAM_HOURS_JOB];
            DateTime expiryDate = DateTime.UtcNow - TimeSpan.FromHours(hours);
            DateTime jobEndTime;

            // Get jobs that have expired
            lock (m_Jobs)
            {
                foreach (IJob job in this.Jobs)
                {
                    // The end time is the start time plus the duration, so a job's age counts from
                    // when it finished, not when it started; a pending job has not been processed yet and stays.
                    jobEndTime = job.ProcessedAt + job.ProcessingTime;
                    if (JobState.Pending != job.State && jobEndTime.IsEarlierThan(expiryDate))  // Removing the jobs older than the expiry date
                        CleanJob(job);
                }

                // After pruning, results whose JobId no longer matches any remaining job are
                // dropped, so results do not outlive their job; the matches are copied to an array
                // before removal so the collection is not changed while it is being queried.
                SortedSet<Guid> jobIDs = new SortedSet<Guid>(this.Jobs.Select(job => job.ID));
                IJobResult[] results;
                lock (m_JobResults)
                {
                    results = m_JobResults.Where(jobResult => !jobIDs.Contains(jobResult.JobId)).ToArray();
                    foreach (IJobResult jobResult in results)
                    {
                        m_JobResults.Remove(jobResult);
                    }
                }
            }
        }

        private void CleanJob(IJob job)
        {
            // C# locks are re-entrant, so taking m_Jobs again here while CleanJobs already holds
            // it on the same thread does not block.
            lock (m_Jobs)
            {
                IEnumerable<KeyValuePair<JobPriority, IJob>> jobs = m_Jobs.Where(j => j.Value.ID.Equals(job.ID));
                // Entries are keyed by priority, so the ID is matched on the value, and only the
                // first entry with that ID is removed.
                if (jobs.Count() > 0)
                    m_Jobs.Remove(jobs.First());
            }

            // The job's files are cleaned after the job has left the job collection, outside the
            // lock.
            FileTransferService.CleanJobFiles(this.Config, job, this.Log);
        }

        private string GetSettingsFilename()
        {
            // For this class the result is ToolsConfig/automation/tasks/CutsceneScripterTask.xml;
            // the file name comes from the runtime type, not a fixed string.
            return (Path.Combine(Config.ToolsConfig, "automation", "tasks",
                String.Format("{0}.xml", this.GetType().Name)));
        }

        #endregion // Private Methods

        #region Monitoring Method(s)

        /// <summary>
        /// Load the monitoring dictionary from XML file configuration
        /// </summary>
        private void LoadMonitoringLocations()
        {
            (MonitoredPaths as List<String>).Clear();

            // When the file is missing and no paths remain after the clear, an error is logged and
            // the task monitors nothing.
            String monitoringFilename = Config.Environment.Subst((String)Parameters[PARAM_MONITOR_PATH_FILE]);
            if (!File.Exists(monitoringFilename) && MonitoredPaths.Count() == 0)
            {
                Log.ErrorCtx(LOG_CTX, "Monitoring file does not exist ({0}).  Asset builder task will not be monitoring any locations.", monitoringFilename);
                return;
            }
            DateTime lastWriteTime = File.GetLastWriteTime(monitoringFilename);
            // A differing write time means the file is new to this instance or changed since the
            // last read, and only then are the individual paths logged.
            bool logMonitoringPaths = this.MonitoringFileLastModified != lastWriteTime;

            if (logMonitoringPaths && (this.MonitoringFileLastModified != DateTime.MinValue))
            {
                Log.MessageCtx(LOG_CTX, " ");
                Log.MessageCtx(LOG_CTX, "*** Monitoring paths may have been modified : {0} ***", monitoringFilename);
                Log.MessageCtx(LOG_CTX, " ");
            }

            // update last modified timestamp
            this.MonitoringFileLastModified = lastWriteTime;

            XDocument monitoringDoc = XDocument.Load(monitoringFilename);

            ICollection<String> monitoringPaths = new List<String>();
            foreach (XElement locationElem in monitoringDoc.Descendants("location"))
            {
                // A location element without a path attribute makes Attribute return null, so
                // reading Value throws and loading stops.
                String monitoringPath = locationElem.Attribute("path").Value;

                // Context: we can monitor core or dlc branches via the monitoring file.  Branches need to also be represented
                // per-project so we support environment depedency resolution here via these configuration objects.

                if (logMonitoringPaths)
                {
                    Log.MessageCtx(LOG_CTX, "Monitoring Path: {0}", monitoringPath);
                }

                monitoringPaths.Add(monitoringPath);
            }

            ICollection<String> monitoringPathsEvaluated = new List<String>();
            foreach (string monitoringPath in monitoringPaths)
            {
                // Each path is expanded through the environment of the core project branch that
                // matches the task's branch; a missing branch throws, but only when the file lists
                // at least one location.
                String branch = Options.Branch.Name;
                if (!Options.CoreProject.Branches.ContainsKey(branch))
                {
                    throw (new ArgumentException(String.Format("Core project does not have branch '{0}' defined.", branch)));
                }
                String monitoringPathEvaluated = Options.CoreProject.Branches[branch].Environment.Subst(monitoringPath);
                if (logMonitoringPaths)
                {
                    Log.MessageCtx(LOG_CTX, "Core project evaluated monitoring path: {0}", monitoringPathEvaluated);
                }

                monitoringPathsEvaluated.Add(monitoringPathEvaluated);
            }

            ICollection<String> monitoringPathsAll = new List<String>();
            monitoringPathsAll.AddRange(monitoringPathsEvaluated);

            if (monitoringPathsAll.Any())
            {
                // Distinct drops repeated paths before Perforce mapping, so two locations that
                // expand to the same path are mapped once; each mapping's depot filename is then
                // appended to MonitoredPaths.
                FileMapping[] files = FileMapping.Create(P4, monitoringPathsAll.Distinct().ToArray());
                (MonitoredPaths as List<String>).AddRange(files.Select(fm => fm.DepotFilename));
            }
            else
            {
                // Reached when the file exists but contains no location elements.
                Log.ErrorCtx(LOG_CTX, "There are no monitoring locations, please examine your monitoring file {0}", monitoringFilename);
            }
        }
        #endregion // Monitoring Method(s)
    }

} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
