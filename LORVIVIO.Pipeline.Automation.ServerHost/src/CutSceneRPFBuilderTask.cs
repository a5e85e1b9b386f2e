/*
 * Watches submitted Perforce changelists for files under a set of monitored depot paths and queues
 * one cutscene RPF build job for each changelist that touches them. The constructor reads the task
 * parameters from an XML settings file, then builds the monitored path list. Update rebuilds that
 * list on every call before it fetches changelists, so edits to the monitoring file take effect on
 * the next poll. Each location in the monitoring file is expanded through the core project's
 * branch environment and through every DLC project that defines the same branch, then mapped to
 * depot paths. Job creation, selection and cleanup hold the m_Jobs lock while they read or change
 * the job list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using P4API;
using LORVIVIO.Base;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Xml;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.ServerHost.Services;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    /// <summary>
    /// Cutscene RPF builder monitoring task.
    /// </summary>
    public class CutSceneRPFBuilderTask : MonitoringTaskBase
    {
        #region Constants
        /// <summary>
        /// Task name handed to the base constructor together with DESC and the CutSceneRPFBuilder
        /// capability type.
        /// </summary>
        private static readonly String NAME = "Cutscene RPF Builder";

        private static readonly String DESC = "Cutscene RPF Builder monitoring task.";

        private static readonly String LOG_CTX = "Automation:CutSceneRPFBuilderTask";

        /// <summary>
        /// The parameter keys below are looked up in the dictionary loaded from the settings file.
        /// File parameters are strings run through environment substitution, and the hour
        /// parameters are cast straight to int.
        /// </summary>
        private static readonly String PARAM_MONITOR_PATH_FILE = @"Path Monitoring File";

        private static readonly String PARAM_EMAIL_NOTIFICATIONS_FILE = @"Notifications File";

        private static readonly String PARAM_DISPATCH_SCHEME_FILE = @"Dispatch Scheme File";

        private static readonly String PARAM_HOURS_JOB = @"Hours to Keep Completed Jobs";

        private static readonly String PARAM_HOURS_TO_KEEP_PENDING_JOBS = @"Hours to Keep Pending Jobs";
        #endregion // Constants

        #region Properties
        public DispatchScheme DispatchScheme { get; set; }

        /// <summary>
        /// Write time of the monitoring file at its last load. It starts at DateTime.MinValue, so
        /// the first load logs the paths but not the "may have been modified" banner.
        /// </summary>
        private DateTime MonitoringFileLastModified { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; loads parameters from the task settings file.
        /// </summary>
        public CutSceneRPFBuilderTask(CommandOptions options)
            : this(new String[] { String.Empty }, options)
        {
        }

        /// <summary>
        /// Constructor; loads parameters from the task settings file.
        /// </summary>
        /// <param name="locations"></param>
        /// <param name="options"></param>
        public CutSceneRPFBuilderTask(IEnumerable<string> locations, CommandOptions options)
            : base(NAME, DESC, CapabilityType.CutSceneRPFBuilder, locations, options)
        {
            // Load our parameters
            String filename = GetSettingsFilename();
            // Parameters must be filled before LoadMonitoringLocations runs, because that method
            // reads the monitoring file path from them.
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref parameters, false, false);
            this.Parameters = parameters;

            //monitoring file config
            MonitoringFileLastModified = DateTime.MinValue;

            // Fills MonitoredPaths at construction, so the task has paths before the first Update.
            LoadMonitoringLocations();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Implementation of update method; look for job changes.
        /// </summary>
        public override void Update()
        {
            // Reloading before the changelists are filtered means a changed monitoring file
            // applies to this poll.
            LoadMonitoringLocations();

            IEnumerable<Changelist> changelists = GetSubmittedChangelists();
            if (changelists.Count() > 0)
            {
                // Records the highest changelist number fetched; for example, 1200, 1207 and 1203
                // give 1207. It is left unchanged when nothing was fetched.
                this.MaximumChangelist = changelists.Select(changelist => changelist.Number).Max();
            }

            int createdJobCount = 0;
            lock (m_Jobs)
            {
                foreach (Changelist changelist in changelists)
                {
                    Log.MessageCtx(LOG_CTX, "Considering changelist #{0} submitted by '{1}' at {2}, which contains {3} files",
                        changelist.Number, changelist.Username, changelist.Time.ToString(), changelist.Files.Count());

                    // A changelist with no files is logged and skipped, so no job is made for it.
                    if (changelist.Files.Count() == 0)
                    {
                        Log.WarningCtx(LOG_CTX, "Empty changelist {0}: {1}.  Ignoring.", changelist.Number,
                            changelist.Description);
                        continue; // Empty changelist; ignore.
                    }
                    else
                    {
                        List<string> files = new List<string>();
                        foreach (string monitoredPath in this.MonitoredPaths)
                        {
                            // Case-insensitive prefix match against each monitored path. A file
                            // that sits under two overlapping monitored paths is added once per
                            // matching path.
                            files.AddRange(changelist.Files.Where((f) => f.ToLower().StartsWith(monitoredPath.ToLower())));
                        }

                        if (files.Any())
                        {
                            // CreateJobsForChangelist queues at most one job, so the count rises
                            // by 0 or 1 for each changelist.
                            IEnumerable<FileMapping> mappings = FileMapping.Create(P4, files.ToArray());
                            createdJobCount += CreateJobsForChangelist(changelist, mappings);
                        }
                    }
                }
                // The task is saved only when at least one job was created, and still inside the
                // lock.
                if (createdJobCount > 0)
                {
                    this.Log.MessageCtx(LOG_CTX, " ");
                    this.Log.MessageCtx(LOG_CTX, "**********************");
                    this.Log.MessageCtx(LOG_CTX, "* {0,5} Jobs Created *", createdJobCount);
                    this.Log.MessageCtx(LOG_CTX, "**********************");
                    this.Log.MessageCtx(LOG_CTX, " ");
                    this.Save();
                }
            }
        }

        public string GetJobManagementFile()
        {
            // Dispatch scheme file path after environment substitution; a missing parameter key
            // throws.
            return this.Config.Environment.Subst((string)Parameters[PARAM_DISPATCH_SCHEME_FILE]);
        }

        /// <summary>
        /// The JobCompleted.
        /// </summary>
        /// <param name="job">Job to complete.</param>
        /// <param name="jobResults">Collection of the results of the job to mark as complete.</param>
        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            base.JobCompleted(job, jobResults);
        }

        /// <summary>
        /// Retrieve the path to the Notification Data File for this monitoring task
        /// </summary>
        /// <returns>Returns with the file path to the corresponding notification data file for this monitoring task.</returns>
        public override string GetNotificationDataFile()
        {
            return Config.Environment.Subst((string)Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]);
        }

        /// <summary>
        /// Get a suitable job for the machine name.
        /// </summary>
        /// <param name="machinename"></param>
        /// <returns></returns>
        public override IJob GetSuitableJob(String machinename)
        {
            // Returns the first pending job whose trigger is a FilesTrigger, whatever the machine
            // name; the order is that of PendingJobs. Returns null when there is none.
            lock (m_Jobs)
            {
                foreach (IJob job in this.PendingJobs.Where(j => j.Trigger is FilesTrigger).ToList())
                {
                    return job;
                }
            }
            return null;
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Helper function to retrieve settings filename.
        /// </summary>
        /// <returns></returns>
        private String GetSettingsFilename()
        {
            // For example, ToolsConfig\automation\tasks\CutSceneRPFBuilderTask.xml, because the
            // file name comes from the runtime type name.
            return Path.Combine(
                Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", this.GetType().Name));
        }

        /// <summary>
        /// Load monitoring locations from XML file.
        /// </summary>
        private void LoadMonitoringLocations()
        {
            (this.MonitoredPaths as List<String>).Clear();
            // Environment substitution turns the configured parameter into a concrete file path.
            String monitoringFilePath = this.Config.Environment.Subst((string)Parameters[PARAM_MONITOR_PATH_FILE]);
            // This check runs after MonitoredPaths was cleared, so the count is always zero and a
            // missing file is always logged; the load then stops with no locations monitored.
            if (!File.Exists(monitoringFilePath) && this.MonitoredPaths.Count() == 0)
            {
                this.Log.ErrorCtx(LOG_CTX,
                    "Monitoring file does not exist ({0}).  Asset builder task will not be monitoring any locations.",
                    monitoringFilePath);
                return;
            }

            // Comparing write times is the only change detection. It controls logging, not whether
            // the file is reparsed, and the file is reparsed on every call.
            DateTime lastModifiedTime = File.GetLastWriteTime(monitoringFilePath);
            bool monitoringFileChanged = (MonitoringFileLastModified != lastModifiedTime);

            // The banner appears only on reloads after the first successful one.
            if (monitoringFileChanged && (MonitoringFileLastModified != DateTime.MinValue))
            {
                this.Log.MessageCtx(LOG_CTX, " ");
                this.Log.MessageCtx(LOG_CTX, "*** Monitoring paths may have been modified : {0} ***", monitoringFilePath);
                this.Log.MessageCtx(LOG_CTX, " ");
            }
            MonitoringFileLastModified = lastModifiedTime;

            XDocument document = XDocument.Load(monitoringFilePath);
            ICollection<String> monitoredPathsFromFile = new List<String>();

            foreach (XElement monitoredPath in document.Descendants("location"))
            {
                // A location element without a path attribute makes Attribute return null, so
                // reading Value throws NullReferenceException.
                String monitoringPath = monitoredPath.Attribute("path").Value;

                if (monitoringFileChanged)
                {
                    this.Log.MessageCtx(LOG_CTX, "Monitoring Path: {0}", monitoringPath);
                }

                monitoredPathsFromFile.Add(monitoringPath);
            }

            ISet<String> monitoredPaths = new HashSet<String>();
            ISet<String> monitoringLocations = new HashSet<String>();

            foreach (String monitoringPath in monitoredPathsFromFile)
            {
                // The branch comes from the options. If the core project lacks it, an
                // ArgumentException aborts the reload and whichever constructor or Update called
                // it.
                String branch = this.Options.Branch.Name;
                if (!this.Options.CoreProject.Branches.ContainsKey(branch))
                {
                    throw new ArgumentException(String.Format("Core project does not have branch '{0}' defined.", branch));
                }
                else
                {
                    String evalMonitoringPath;
                    evalMonitoringPath = this.Options.CoreProject.Branches[branch].Environment.Subst(monitoringPath);
                    // The core path also gets Windows environment variables expanded; DLC paths
                    // below go through Subst only.
                    evalMonitoringPath = Environment.ExpandEnvironmentVariables(evalMonitoringPath);
                    if (monitoringFileChanged)
                    {
                        this.Log.MessageCtx(LOG_CTX, "Core project evaluated monitoring path: {0}", evalMonitoringPath);
                    }
                    // The branch check is made against Options.Project, while the loop below walks
                    // Config.DLCProjects.
                    if (!this.Options.Project.Branches.ContainsKey(branch))
                    {
                        throw new ArgumentException(String.Format("DLC project does not have branch '{0}' defined.", branch));
                    }
                    else
                    {
                        // Each DLC project that has the branch adds its own evaluation of the same
                        // location. Projects without it only log a warning.
                        foreach (KeyValuePair<String, IProject> project in this.Config.DLCProjects)
                        {
                            String projectName = project.Key;
                            IProject projectcode = project.Value;
                            if (projectcode.Branches.ContainsKey(branch))
                            {
                                String evalMonitoringPaths =
                                   projectcode.Branches[branch].Environment.Subst(monitoringPath);
                                if (monitoringFileChanged)
                                {
                                    this.Log.MessageCtx(LOG_CTX, " - DLC project evaluated monitoring path: {0}",
                                        evalMonitoringPaths);
                                }
                                monitoringLocations.Add(evalMonitoringPaths);
                            }
                            else
                            {
                                Log.WarningCtx(LOG_CTX, "DLC project branch does not exist: {0}", branch);
                            }
                        }

                        monitoredPaths.Add(evalMonitoringPath);
                    }
                }
            }

            // Each set removes duplicates within its group, and Distinct below removes overlaps
            // between the core and DLC groups.
            ICollection<String> monitorPaths = new List<String>();
            monitorPaths.AddRange(monitoredPaths);
            monitorPaths.AddRange(monitoringLocations);

            if (monitorPaths.Any())
            {
                // Stripping "/..." turns a depot wildcard into a plain prefix for the StartsWith
                // test in Update; for example, //depot/a/... becomes //depot/a.
                FileMapping[] mappings = FileMapping.Create(this.P4, monitorPaths.Distinct().ToArray());
                (this.MonitoredPaths as List<String>).AddRange(
                   mappings.Select(fm => fm.DepotFilename.Replace("/...", String.Empty)));
            }
            else
            {
                // MonitoredPaths stays empty here, so Update finds no matching files and creates
                // no jobs.
                Log.ErrorCtx(LOG_CTX, "There are no monitoring locations, please examine your monitoring file {0}", monitoringFilePath);
            }
        }

        private void CleanJobs()
        {
            // Both hour parameters are cast to int. A missing key throws KeyNotFoundException, and
            // a value of another type throws InvalidCastException.
            int hoursToKeepCompletedJobs = (int)Parameters[PARAM_HOURS_JOB];
            int hoursToKeepPendingJobs = (int)Parameters[PARAM_HOURS_TO_KEEP_PENDING_JOBS];

            // Cutoffs are counted back from the current UTC time; with 48 hours, jobs finished
            // more than 48 hours ago are cleaned.
            DateTime earlierSuccess = DateTime.UtcNow - TimeSpan.FromHours(hoursToKeepCompletedJobs);
            DateTime earlierPending = DateTime.UtcNow - TimeSpan.FromHours(hoursToKeepPendingJobs);

            lock (m_Jobs)
            {
                foreach (IJob job in Jobs)
                {
                    // A job's finish time is the time processing started plus its processing
                    // duration.
                    DateTime processingCompleteTime = job.ProcessedAt + job.ProcessingTime;

                    if (processingCompleteTime.IsEarlierThan(earlierSuccess))
                    {
                        CleanJob(job);
                    }

                    // A job that meets both conditions is passed to CleanJob twice. The second
                    // call finds no entry to remove but still cleans its files.
                    if (job.State == JobState.Pending && job.CreatedAt.IsEarlierThan(earlierPending))
                    {
                        Log.WarningCtx(LOG_CTX, "A Job {0} was found to be in state pending for more than {1} hours. It has been cleaned.", job.ID, hoursToKeepPendingJobs);
                        CleanJob(job);
                    }
                }

                // Clean any jobs results which are not associated with jobs lists
                SortedSet<Guid> jobIDs = new SortedSet<Guid>(Jobs.Select(job => job.ID));
                // Results whose JobId no longer matches any job are collected into an array first,
                // so m_JobResults is not changed while it is being enumerated.
                lock (m_JobResults)
                {
                    IJobResult[] results = this.m_JobResults.Where(jobResult => !jobIDs.Contains(jobResult.JobId)).ToArray();
                    foreach (IJobResult result in results)
                    {
                        m_JobResults.Remove(result);
                    }
                }
            }
        }

        private void CleanJob(IJob job)
        {
            lock (m_Jobs)
            {
                // m_Jobs holds priority and job pairs, and only the first pair with a matching ID
                // is removed.
                IEnumerable<KeyValuePair<JobPriority, IJob>> jobSearch =
                    this.m_Jobs.Where(j => j.Value.ID.Equals(job.ID));
                if (jobSearch.Count() > 0)
                {
                    this.m_Jobs.Remove(jobSearch.First());
                }
            }
            // File cleanup runs outside the lock and also runs when no matching job entry was
            // found.
            FileTransferService.CleanJobFiles(this.Config, job, this.Log);
        }

        private int CreateJobsForChangelist(Changelist changelist,
            IEnumerable<FileMapping> changeListFileMappings)
        {
            // With no mappings nothing is queued and 0 is returned, so the caller's job count
            // stays the same.
            if (!changeListFileMappings.Any())
            {
                Log.ErrorCtx(LOG_CTX, "No files in changelist : this is unexpected.");
                return 0;
            }

            ICollection<string> changeListFilenames = new List<string>();
            // Only depot filenames are kept from the mappings and passed to the job.
            changeListFileMappings.ForEach(fm =>
                     changeListFilenames.Add(fm.DepotFilename));

            // One job is made for each changelist, carrying every mapped file and the whole
            // current MonitoredPaths list; 1 is returned so Update can count it.
            EnqueueJob(new CutSceneRPFBuilderJob(this.Options.Branch, changelist,
                changeListFilenames, this.MonitoredPaths));
            return 1;
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
