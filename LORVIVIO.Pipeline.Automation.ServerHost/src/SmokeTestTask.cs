/*
 * Watches a set of built executables listed in an XML monitoring file and queues smoke test jobs
 * when one of them changes. Each Update reloads the monitoring list if its file changed, syncs
 * each monitored file from Perforce and works out the code changelist it was built from, then
 * compares file write times with the last recorded ones. A newer file with a known changelist, or
 * any newer file when syncing is disabled, triggers job generation from a job definition XML: one
 * job per definition whose platform list includes the executable's platform. Four parallel lists,
 * indexed together, hold each file's path, last seen write time, code changelist and submitted
 * changelist. Clients then pull waiting metrics jobs matched by machine name, and finished jobs
 * older than a configured number of hours are removed after each pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.SourceControl.Perforce;
using P4API;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common;
using System.IO;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.UniversalLog.Util;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    using Platform = LORVIVIO.Platform.Platform;
    /// <summary>
    /// Settings are read once from an XML parameter file in the constructor, while the monitoring
    /// list is reread whenever its own file changes.
    /// </summary>
    public class SmokeTestTask : TaskBase
    {
        #region Variables

        /// <summary>
        /// The human readable name of the task.
        /// </summary>
        private static readonly string NAME = "Smoke Test";

        /// <summary>
        /// Description for the task.
        /// </summary>
        private static readonly string DESC = "Monitors file locations.  When files change, launches a job for client analysis.";

        /// <summary>
        /// Context tag passed to every log call in this class.
        /// </summary>
        private static readonly string LOG_CTX = "Smoke Test Task";

        /// <summary>
        /// Task Parameters.
        /// </summary>
        private static readonly string PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";
        /// <summary>
        /// Keys looked up in the Parameters dictionary loaded from the settings file; each must
        /// match the parameter name in that XML exactly.
        /// </summary>
        private static readonly string PARAM_EMAIL_NOTIFICATIONS_FILE = "Notifications File";
        private static readonly string PARAM_MONITOR_PATH_FILE = "Path Monitoring File";
        private static readonly string PARAM_BRANCH = "Branch";
        private static readonly string PARAM_JOB_DEFINITION_FILE = "JobDef Build Combinations";
        private static readonly string PARAM_UPDATE_SLEEP_TIME = "Update Sleep Time";
        private static readonly string PARAM_SYNC_FILES = "Sync Files";
        /// <summary>
        /// When true, Update treats every existing monitored file as newly written on each pass and
        /// supplies a changelist when none is known.
        /// </summary>
        private static readonly string PARAM_FORCE_MONITORED_FILE_FOUND = "Force Monitored File Found";

        /// <summary>
        /// Task Parameters and Variable
        /// </summary>
        private string Branch;
        /// <summary>
        /// Parameter values keyed by the names above, filled in the constructor and read again
        /// later for file paths and the job retention hours.
        /// </summary>
        private IDictionary<string, object> Parameters;
        /// <summary>
        /// UTC write time of the monitoring file at its last load; starts at MinValue so the first
        /// Update always loads it.
        /// </summary>
        private DateTime LastMonitoringFileWriteTime;
        /// <summary>
        /// Raised once per queued job and lowered once per completed job.
        /// </summary>
        private int JobLock;
        /// <summary>
        /// Milliseconds that Update sleeps after checking the files; zero when unset.
        /// </summary>
        private int UpdateSleepTime;
        private bool SyncFiles;
        private bool ForceMonitoredFileFound;

        /// <summary>
        /// These four lists are parallel: index i in each refers to the same monitored file, so
        /// they are cleared and appended together in LoadMonitoringLocations.
        /// </summary>
        public IList<string> MonitoredFiles { get; set; }
        /// <summary>
        /// Code changelist parsed from the submit description; 0 means not yet known, which blocks
        /// job creation while syncing is enabled.
        /// </summary>
        public IList<uint> MonitoredFilesCLs { get; set; }
        /// <summary>
        /// Changelist in which the monitored file itself was most recently submitted.
        /// </summary>
        public IList<uint> MonitoredFilesSubmittedAsCLs { get; set; }
        /// <summary>
        /// Write time seen when jobs were last generated for each file; MinValue until then.
        /// </summary>
        public IList<System.DateTime> LastWriteTime { get; set; }

        #endregion // Variables

        /// <summary>
        /// Reads the settings XML named after the task type and applies defaults for any parameter
        /// it lacks.
        /// </summary>
        public SmokeTestTask(CommandOptions options)
            : base(NAME, DESC, CapabilityType.SmokeTestServer, options)
        {
            this.Parameters = new Dictionary<string, Object>();
            this.LastMonitoringFileWriteTime = DateTime.MinValue;
            this.JobLock = 0;

            LastWriteTime = new List<System.DateTime>();
            MonitoredFiles = new List<string>();
            MonitoredFilesCLs = new List<uint>();
            MonitoredFilesSubmittedAsCLs = new List<uint>();
            
            string filename = GetSettingsFilename();
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref this.Parameters, false, false);
            //Check branch integrity
            if (Parameters.ContainsKey(PARAM_BRANCH))
            {
                Branch = (string)Parameters[PARAM_BRANCH];
                // A branch name absent from the project configuration falls back to "dev", as does
                // a missing Branch parameter; the result selects which branch environment expands
                // monitoring paths.
                if (!Config.Project.Branches.ContainsKey(Branch))
                {
                    Log.WarningCtx(LOG_CTX, "Branch {0} not found.  Using DefaultBranch {1}", Branch, Config.Project.DefaultBranch.Name);
                    Branch = "dev";
                }
            }
            else
            {
                Branch = "dev";
            }

            if (Parameters.ContainsKey(PARAM_SYNC_FILES))
            {
                // Convert.ToBoolean accepts a bool or text such as "true" or "False"; other text
                // throws here and stops construction.
                SyncFiles = Convert.ToBoolean(Parameters[PARAM_SYNC_FILES]);
            }
            else
            {
                SyncFiles = true;
            }

            if (Parameters.ContainsKey(PARAM_FORCE_MONITORED_FILE_FOUND))
            {
                ForceMonitoredFileFound = Convert.ToBoolean(Parameters[PARAM_FORCE_MONITORED_FILE_FOUND]);
            }
            else
            {
                ForceMonitoredFileFound = false;
            }

            if (Parameters.ContainsKey(PARAM_UPDATE_SLEEP_TIME))
            {
                // Value in milliseconds, e.g. "60000" makes each Update wait one minute.
                UpdateSleepTime = Convert.ToInt32(Parameters[PARAM_UPDATE_SLEEP_TIME]);
            }
            else
            {
                UpdateSleepTime = 0;
            }
        }


        #region Task Methods

        /// <summary>
        /// Runs one monitoring pass: reload the list, sync and resolve changelists, queue jobs for
        /// changed files, wait, then clean old jobs. The changelist lookup must come before the
        /// comparison, because that comparison requires a nonzero changelist while syncing.
        /// </summary>
        public override void Update()
        {
            //reload configuration if modified
            LoadMonitoringLocations(); 
            SyncMonitoredFiles();

            for (int i = 0; i < MonitoredFiles.Count; ++i)
            {
                // Checks the local path; a missing file only logs a warning and keeps its recorded
                // time, so it triggers once it appears.
                FileInfo info = new FileInfo(MonitoredFiles[i]);
                if(info.Exists)
                {
                    DateTime fileLastWrite = info.LastWriteTime;
                    if (ForceMonitoredFileFound)
                    {
                        // The recorded time plus five minutes is always newer, so the comparison
                        // below passes on every pass while this flag is set.
                        fileLastWrite = LastWriteTime[i].AddMinutes(5);
                        if (MonitoredFilesCLs[i] == 0)
                        {
                            // Uses this fixed value for both changelists only while no changelist
                            // has been resolved.
                            MonitoredFilesCLs[i] = MonitoredFilesSubmittedAsCLs[i] = 5370843;
                        }
                    }
                    Log.MessageCtx(LOG_CTX, "Update: MonitoredFiles found {0} @ {1}", MonitoredFiles[i], fileLastWrite);

                    // Example: with SyncFiles true, a file written at 10:05 against a recorded
                    // 10:00 whose changelist is still 0 is skipped and retried next pass; with
                    // SyncFiles false the changelist is not needed and jobs are queued with 0.
                    if ((fileLastWrite > LastWriteTime[i]) && (!SyncFiles || (MonitoredFilesCLs[i] != 0)))
                    {
                        Log.MessageCtx(LOG_CTX, "New exe found {0}.  Creating Smoke Test Task", MonitoredFiles[i]);
                        // Recording the time first means this write is not picked up again on
                        // later passes.
                        LastWriteTime[i] = fileLastWrite;
                        GenerateJobsFromMonitoring(MonitoredFiles[i], MonitoredFilesCLs[i], MonitoredFilesSubmittedAsCLs[i]);
                        MonitoredFilesCLs[i] = 0;  //once jobs are generated the CL is no longer needed, and we need to go through the SyncMonitoredFiles function again
                    }
                }
                else
                {
                    Log.WarningCtx(LOG_CTX, "MonitoredFile {0} not found", MonitoredFiles[i]);
                }
            }

            Log.MessageCtx(LOG_CTX, "Waiting {0} ms...", UpdateSleepTime);
            // Blocks the calling thread for UpdateSleepTime; cleaning runs only after the wait.
            System.Threading.Thread.Sleep(UpdateSleepTime);
            CleanJobs();
        }


        /// <summary>
        /// Syncs the monitored files and gets the changelists they were built from
        /// </summary>
        public void SyncMonitoredFiles()
        {
            // Any exception, including Perforce or parse failures, is caught for the whole loop,
            // so later files in the list are skipped for this pass and an email is sent instead.
            try
            {
                // One connection serves every file and is closed when the using block ends.
                using (P4 p4 = base.Options.Project.SCMConnect())
                {
                    for (int i = 0; i < MonitoredFiles.Count; ++i)
                    {
                        //Sync files
                        string monitoredFile = String.Format("{0}{1}", MonitoredFiles[i], "#head");
                        // With syncing disabled no Perforce call is made, so changelists stay as
                        // they are.
                        if (SyncFiles)
                        {
                            Log.MessageCtx(LOG_CTX, "SyncP4 {0}", monitoredFile.ToString());
                            P4RecordSet syncResult = p4.Run("sync", monitoredFile);
                            // Sync returns no records when the workspace already has the head
                            // revision.
                            if (syncResult.Records.Count() == 0)
                            {
                                Log.MessageCtx(LOG_CTX, "SyncP4 complete. File {0} up-to-date", MonitoredFiles[i]);
                            }
                            else
                            {
                                Log.MessageCtx(LOG_CTX, "SyncP4 complete. File {0} updated", MonitoredFiles[i]);
                            }

                            //Find change list number
                            if (MonitoredFilesCLs[i] == 0)
                            {
                                // Runs only while the code changelist is unknown, that is after a
                                // load or after Update queued jobs and reset it; "changes -m 1"
                                // gives the latest submit touching the file.
                                P4RecordSet searchResult = p4.Run("changes", "-m", "1", MonitoredFiles[i]);
                                if (searchResult.Records.Count() >= 1)
                                {
                                    MonitoredFilesSubmittedAsCLs[i] = uint.Parse(searchResult.Records[0]["change"]);
                                    Log.MessageCtx(LOG_CTX, "P4 changes complete.  New executable submitted as CL {0}", MonitoredFilesSubmittedAsCLs[i]);

                                    // The submit description of that change carries the code
                                    // changelist the executable was built from.
                                    P4RecordSet descResult = p4.Run("describe", "-s", MonitoredFilesSubmittedAsCLs[i].ToString());
                                    Log.MessageCtx(LOG_CTX, "P4 describe complete {0}", descResult.Records[0]["desc"]);

                                    // Example: a description "Build.CL100-200.done" splits into
                                    // "Build", "CL100-200" and "done"; the middle part becomes
                                    // "100-200" and its last dash-separated piece gives 200. If
                                    // several parts start with CL the last one wins; if none does,
                                    // cl stays 0 and jobs wait.
                                    string[] components = descResult.Records[0]["desc"].Split('.');
                                    uint cl = 0;
                                    foreach (string comp in components)
                                    {
                                        if (comp.StartsWith("CL"))
                                        {
                                            string clStr = comp.Replace("CL", "");
                                            string[] clStrArray = clStr.Split('-');
                                            // uint.Parse throws on non-numeric text, which lands
                                            // in the catch below.
                                            cl = uint.Parse(clStrArray[clStrArray.Count() - 1]);
                                        }
                                    }
                                    Log.MessageCtx(LOG_CTX, "Executable based on CL {0}", cl);
                                    MonitoredFilesCLs[i] = cl;
                                }
                                else
                                {
                                    // Empty changes output leaves the changelist at 0, so Update
                                    // keeps waiting for this file.
                                    Log.WarningCtx(LOG_CTX, "Could not get the changes for file {0}. Are we logged in to P4?", MonitoredFiles[i]);
                                    MonitoredFilesCLs[i] = 0;
                                }
                            }
                        }
                        else
                        {
                            Log.WarningCtx(LOG_CTX, "Not synching due to Sync Files config.  Command:{0}", monitoredFile.ToString());
                        }  //done syncFiles
                    }
                }  //done syncP4
            }
            catch (Exception ex)
            {
                // The warning and email carry the full exception text and the machine name.
                string subject = String.Format("SyncMonitoredFiles Exception: {0}", ex.ToString());

                Log.WarningCtx(LOG_CTX, subject);
                string[] to = new string[] { "smoketest-admin@studio.example" };

                string header = String.Format("SmokeTestServer {0} ex:{1}", Environment.MachineName, subject);
                string[] attachments = new string[] { };
                string message = String.Format("{0}. Do we need to log in to p4?", header);

                Email.SendEmail(Options.Config, to, header, message, attachments);
                Log.MessageCtx(LOG_CTX, "Mailing exception to {0}", String.Join(", ", to));
            }
        }


        /// <summary>
        /// Expands environment variables in the configured notifications file path; the dictionary
        /// indexer throws KeyNotFoundException if the parameter is absent.
        /// </summary>
        public override String GetNotificationDataFile()
        {
            return Config.Environment.Subst((String)this.Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]);
        }

        /// <summary>
        /// Balances the increment made for each queued job in GenerateJobsFromMonitoring.
        /// </summary>
        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            JobLock--;
        }
        #endregion // Task Methods

        #region Private Methods

        /// <summary>
        /// Rebuilds the monitored file lists only when the monitoring XML is newer than at the last
        /// load; otherwise it leaves all state untouched.
        /// </summary>
        private void LoadMonitoringLocations()
        {
            string monitoringPath = Config.Environment.Subst((String)this.Parameters[PARAM_MONITOR_PATH_FILE]);
            // Only a missing file with nothing loaded yet stops here; once files are loaded,
            // File.GetLastWriteTimeUtc reports a 1601 time for a missing file, which is older than
            // the stored time, so the current list is kept.
            if ((false == System.IO.File.Exists(monitoringPath)) && (0 == MonitoredFiles.Count()))
            {
                Log.ErrorCtx(LOG_CTX, "Monitoring file does not exist ({0}).  Smoke Test task will not be monitoring any locations.", monitoringPath);
                return;
            }

            if (LastMonitoringFileWriteTime >= System.IO.File.GetLastWriteTimeUtc(monitoringPath))
                return;

            Log.MessageCtx(LOG_CTX, "Checking for update in Monitoring Locations...{0}", monitoringPath);
            // Clearing resets every recorded write time and changelist, so after any edit to the
            // monitoring file each existing executable triggers jobs again once its changelist is
            // known.
            MonitoredFiles.Clear();
            LastWriteTime.Clear();
            MonitoredFilesCLs.Clear();
            MonitoredFilesSubmittedAsCLs.Clear();
            LastMonitoringFileWriteTime = System.IO.File.GetLastWriteTimeUtc(monitoringPath);

            XDocument xmlDoc = XDocument.Load(monitoringPath);
            foreach (XElement monitoringFile in xmlDoc.Descendants("location"))
            {
                // Each location element needs a path attribute, e.g. <location path="..."/>;
                // macros in it are expanded with the chosen branch's environment.
                string locationPath = monitoringFile.Attribute("path").Value;
                string expandedPath = Config.Project.Branches[Branch].Environment.Subst(locationPath);
                Log.MessageCtx(LOG_CTX, "Adding ...{0}... to monitoring", expandedPath);
                MonitoredFiles.Add(expandedPath);
                LastWriteTime.Add(DateTime.MinValue);

                MonitoredFilesCLs.Add(0);
                MonitoredFilesSubmittedAsCLs.Add(0);
            }
        }

        /// <summary>
        /// Reads the platforms a job definition applies to from its RestrictToPlatforms element,
        /// split on spaces and semicolons; e.g. "Win64;PS4" yields Win64 and PS4.
        /// </summary>
        private List<LORVIVIO.Platform.Platform> ParseRestrictedPlatforms(XElement xmlJobElement)
        {
            List<Platform> restrictToPlatforms = new List<Platform>();

            XElement xmlPlatforms = xmlJobElement.Element("RestrictToPlatforms");
            if (xmlPlatforms != null)
            {
                string platformList = xmlPlatforms.Value;
                string[] platformStrings = platformList.Split(new char[] { ' ', ';' });

                if (platformStrings.Length == 0)
                {
                    restrictToPlatforms.Add(Platform.Win64);
                    restrictToPlatforms.Add(Platform.PS4);
                    restrictToPlatforms.Add(Platform.XboxOne);
                }
                else
                {
                    for(int i = 0; i< platformStrings.Length; i++)
                    {
                        Platform platform;

                        // Enum.TryParse is case-sensitive here, so "win64" would be logged and
                        // dropped rather than matched.
                        if (Enum.TryParse(platformStrings[i], out platform))
                        {
                            restrictToPlatforms.Add(platform);
                        }
                        else
                        {
                            Log.ErrorCtx(LOG_CTX, "Error creating SmoketestJob from XML. Could not parse '{0}' as a platform in <RestrictToPlatforms>.", platformStrings[i]);
                        }
                    }   
                }
            }
            else
            {
                // Without the element, a definition applies to Win64, PS4 and XboxOne.
                restrictToPlatforms.Add(Platform.Win64);
                restrictToPlatforms.Add(Platform.PS4);
                restrictToPlatforms.Add(Platform.XboxOne);
            }
            return restrictToPlatforms;
        }

        /// <summary>
        /// Queues one job for each pairing of a Job definition with a platform in its list that
        /// equals the platform detected from the executable path; returns false without queuing
        /// when no job definition file is configured.
        /// </summary>
        private bool GenerateJobsFromMonitoring(string exePath, uint changelist, uint submittedChangelist)
        {
            if (Parameters.ContainsKey(PARAM_JOB_DEFINITION_FILE))
            {
                using (P4 p4 = base.Options.Project.SCMConnect())
                {
                    string defFile = Config.Environment.Subst((String)Parameters[PARAM_JOB_DEFINITION_FILE]);
                    XDocument xmlDoc = XDocument.Load(defFile);

                    IEnumerable<XElement> jobs = xmlDoc.Descendants("Job");
                    // Both job kinds are triggered by the submitted changelist of the executable,
                    // not by the code changelist.
                    Changelist initialCL = new Changelist(p4, (int)submittedChangelist);
                    // Detected once for all definitions; an executable whose path names no known
                    // platform maps to Independent and only matches definitions that list it.
                    Platform exePlatform = DetectPlatform(exePath);
                    // Create a smoke test job for every job definition and restricted platform that matches our executable
                    jobs.ForEach(xmlJob =>
                    {
                        IEnumerable<Platform> restrictedPlatforms = ParseRestrictedPlatforms(xmlJob);
                        foreach (Platform restrictedPlatform in restrictedPlatforms)
                        {
                            if (restrictedPlatform == exePlatform)
                            {
                                //Non-metric jobs have a placeholder value of 0, and shouldn't matter
                                BaseSmokeTestJob job = new BaseSmokeTestJob(
                                    xmlJob,
                                    new ChangelistTrigger(initialCL),
                                    CapabilityType.SmokeTestServer,
                                    restrictedPlatform,
                                    GetBuildConfigFromExe(exePath),
                                    base.Options.Branch);

                                // A type attribute equal to SmokeTestMetricsJob, ignoring case,
                                // replaces the base job with a metrics job; any other or missing
                                // type keeps the base job.
                                if (String.Compare((string)xmlJob.Attribute("type"), "SmokeTestMetricsJob", true) == 0)
                                {
                                    job = new SmokeTestMetricsJob(xmlJob,
                                        CapabilityType.SmokeTestServer,
                                        new ChangelistTrigger(initialCL),
                                        restrictedPlatform,
                                        GetBuildConfigFromExe(exePath),
                                        base.Options.Branch,
                                        submittedChangelist,
                                        0,
                                        changelist, //Signifies last CL of Game Code
                                        0);
                                }

                                // Set after construction, so both job kinds end up with the same
                                // path, changelists and sync flag.
                                job.ExePath = exePath;
                                job.Changelist = changelist; //Signifies last CL of Game Code
                                job.CodeBuilderChangelist = submittedChangelist;
                                job.SyncFiles = SyncFiles;
                                // Example: with changelist 200, a command line "-cl=[Changelist]"
                                // becomes "-cl=200"; the log file name gets the same substitution.
                                job.CommandLine = job.CommandLine.Replace("[Changelist]", job.Changelist.ToString());
                                job.LogFile = job.LogFile.Replace("[Changelist]", job.Changelist.ToString());
                                JobLock++;
                                // Queued jobs wait for their client: GetSuitableJob hands out waiting jobs.
                                job.State = JobState.Waiting;
                                EnqueueJob(job);
                            }
                        }
                    });
                }
            }
            else
            {
                Log.ErrorCtx(LOG_CTX, "Missing SmokeTest_jobdef.xml. Refresh your tools directory.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the newest waiting metrics job assigned to the requesting machine, comparing
        /// names without case; base smoke test jobs and jobs with no client name are never handed
        /// out here, and null means nothing suitable.
        /// </summary>
        public override IJob GetSuitableJob(String machinename)
        {
            Log.MessageCtx(LOG_CTX, "Client '{0}' is requesting a suitable job.", machinename.ToLower());

            // Holding the job collection lock keeps the query consistent with CleanJob, which
            // removes entries under the same lock.
            lock (this.m_Jobs)
            {
                IEnumerable<SmokeTestMetricsJob> waitingJobs =
                    from j in this.Jobs.OfType<SmokeTestMetricsJob>()
                    where (j.State == JobState.Waiting)
                    orderby j.CreatedAt descending
                    select j;

                foreach (SmokeTestMetricsJob j in waitingJobs)
                {
                    if (j.ClientName == null || !String.Equals(j.ClientName, machinename, StringComparison.CurrentCultureIgnoreCase))
                        continue;

                    return j;
                }
            }

            return null;
        }


        /// <summary>
        /// Returns the first platform, in enum declaration order, whose build-tool name appears as
        /// a substring of the path, so enum order decides when several match.
        /// </summary>
        private LORVIVIO.Platform.Platform DetectPlatform(string exePath)
        {
            foreach (Platform p in (Platform[])Enum.GetValues(typeof(Platform)))
            {
                if (exePath.Contains(PlatformUtils.PlatformToRagebuilderPlatform(p)))
                    return p;
            }
            Log.ErrorCtx(LOG_CTX, "Platform not found in exePath {0}; defaulting to Independent", exePath);
            return Platform.Independent;
        }

        /// <summary>
        /// Derives the build configuration from the executable path; the initial value only fills
        /// the out parameter.
        /// </summary>
        private BuildConfig GetBuildConfigFromExe(string exe)
        {
            BuildConfig buildConfig = BuildConfig.BankRelease;
            if (BuildConfigUtils.TryParseFromFilepath(exe, out buildConfig))
            { return buildConfig; }

            // The exception leaves through GenerateJobsFromMonitoring into Update, ending that
            // pass before the wait and cleaning.
            throw new NotImplementedException(String.Format("Could not find build configuration that matches with the executable: {0}.", exe));
        }

        /// <summary>
        /// Retrieve the pool's status.
        /// </summary>
        public override TaskStatus Status()
        {
            // Status snapshot built from this task.
            return new TaskStatus(this);
        }

        #region NotificationHandler methods

        /// <summary>
        /// No notifications are sent before a job starts for this task.
        /// </summary>
        public override void SendPreJobNotifications(IJob job, Uri workerUri, Guid workerGuid) { }
        #endregion //NotificationHandler methods

        /// <summary>
        /// Return the XML settings file for the smoke test task.
        /// </summary>
        private String GetSettingsFilename()
        {
            // The path is ToolsConfig/automation/tasks/ followed by the runtime type name plus
            // ".xml", e.g. SmokeTestTask.xml for this class.
            return Path.Combine(Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", this.GetType().Name));
        }

        #endregion // Private Methods

        #region Job Cleaning Methods

        /// <summary>
        /// Drops completed, archived and timed-out jobs whose finish time lies before now minus the
        /// configured hours.
        /// </summary>
        private void CleanJobs()
        {
            // The cast requires the stored value to be an int, and the parameter must be present.
            int hours = (int)Parameters[PARAM_HOURS_JOB];
            // Example: with 24 hours at 12:00 UTC, a job that finished at 11:00 the previous day
            // is removed, while one that finished at 13:00 is kept.
            DateTime cutOffTime = DateTime.UtcNow - TimeSpan.FromHours(hours);
            IEnumerable<IJob> jobsToCheck =
                from j in this.Jobs
                where JobState.Completed == j.State || JobState.Archived == j.State || JobState.TimedOut == j.State
                select j;

            foreach (IJob job in jobsToCheck)
            {
                // The finish time is the processing start plus its duration.
                DateTime jobCompletedTime = job.ProcessedAt + job.ProcessingTime;
                if (jobCompletedTime.IsEarlierThan(cutOffTime))
                    CleanJob(job);
            }
        }

        /// <summary>
        /// Removes the first job collection entry whose job ID matches, under the collection lock,
        /// then deletes the job's transferred files outside the lock.
        /// </summary>
        private void CleanJob(IJob job)
        {
            lock (this.m_Jobs)
            {
                IEnumerable<KeyValuePair<JobPriority, IJob>> jobs =
                    from j in this.m_Jobs
                    where j.Value.ID.Equals(job.ID)
                    select j;

                if (jobs.Count() > 0)
                {
                    this.m_Jobs.Remove(jobs.First());
                }
            }
            // Runs even if no entry matched, so files are also cleaned for jobs already removed.
            LORVIVIO.Pipeline.Automation.ServerHost.Services.FileTransferService.CleanJobFiles(this.Config, job, this.Log);
        }

        #endregion // Job Cleaning Methods
    }
}
