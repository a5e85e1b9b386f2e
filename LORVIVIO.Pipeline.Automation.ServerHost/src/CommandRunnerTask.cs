/*
 * Turns submitted changelists into command jobs, gives them out to worker machines, and merges
 * compatible pending jobs into combined ones. Each Update clears old jobs and orphan results. It
 * then reloads the sub-tasks from XML files in a configured folder, which may first be synced from
 * Perforce, rebuilds the monitored depot paths, and enqueues one job per sub-task whose monitor
 * paths match files in each non-empty changelist. GetSuitableJob picks a pending job for the
 * asking machine and may first merge it with partners through ConsumeJobs, CanBind, Associated and
 * Bind. Job collections come from the base class and are locked while they change; Tasks is
 * rebuilt on every Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Jobs.JobData;
using LORVIVIO.Pipeline.Automation.Common.Notifications;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.ServerHost.Services;
using LORVIVIO.Pipeline.Automation.ServerHost.Tasks.CommandRunner;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.UniversalLog;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    public partial class CommandRunnerTask : MonitoringTaskBase
    {
        #region Constants

        private static readonly string NAME = "Command Runner";
        private static readonly string DESC = "Command Runner monitoring task.";
        private static readonly string LOG_CTX = "Automation:CommandRunnerTask";
        /// <summary>
        /// These are keys into the Parameters dictionary that the constructor loads from the
        /// settings XML; each one except the sync flag is read by indexer with no fallback.
        /// </summary>
        private static readonly string PARAM_COMMANDS_FOLDER = "Command XML Location";
        private static readonly string PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";
        private static readonly string PARAM_HOURS_TO_KEEP_PENDING_JOBS = "Hours to Keep Pending Jobs";
        private static readonly string PARAM_DISPATCH_SCHEME_FILE = "Dispatch Scheme File";
        private static readonly string PARAM_SYNC_SUBTASKS = "Sync Commands";
        /// <summary>
        /// Backslash plus three dots marks a recursive monitor path; CreateJobsForChangelist cuts
        /// the path at this marker and treats any text after it as a required filename ending.
        /// </summary>
        private static readonly string P4_PATH_END = "\\...";

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Sub-tasks parsed from the command XML files; LoadCommandSubTasks replaces this list on
        /// every Update, and job matching and notifications look sub-tasks up in it by name.
        /// </summary>
        private IList<CommandRunnerSubTask> Tasks;

        #endregion // Fields

        #region Properties

        public DispatchScheme DispatchScheme { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Delegates with a single empty location, so the base class gets one location entry.
        /// </summary>
        public CommandRunnerTask(CommandOptions options)
            : this(new string[] { String.Empty }, options)
        {
        }

        /// <summary>
        /// The base constructor runs first, so Config is ready when the settings path is built
        /// below.
        /// </summary>
        public CommandRunnerTask(IEnumerable<String> locations, CommandOptions options)
            : base(NAME, DESC, CapabilityType.AnySuitableMachine, locations, options)
        {
            string settingsFilename = GetSettingsFilename();
            IDictionary<string, object> taskParameters = new Dictionary<string, object>();
            // Load fills the dictionary through a ref argument; the result then replaces
            // Parameters, so keys that the file lacks make later lookups such as PARAM_HOURS_JOB
            // throw.
            LORVIVIO.Base.Xml.Parameters.Load(settingsFilename, ref taskParameters);
            Parameters = taskParameters;
        }

        #endregion // Constructor(s)

        #region Private members

        /// <summary>
        /// Settings Filename.
        /// </summary>
        private string GetSettingsFilename()
        {
            // Uses the runtime type name, so this class reads
            // ToolsConfig\automation\tasks\CommandRunnerTask.xml and a subclass reads its own file
            // name.
            return Path.Combine(this.Config.ToolsConfig, "automation", "tasks",
                String.Format("{0}.xml", this.GetType().Name));
        }

        /// <summary>
        /// Sync the command folder's files to their head revisions.
        /// </summary>
        private void SyncCommandFolder(String commandFolder)
        {
            Log.MessageCtx(LOG_CTX, "Syncing command folder {0}", commandFolder);
            // Path.Combine adds the Perforce "..." wildcard, so every file below the folder is
            // synced, even though loading later reads only the top level.
            P4.Run("sync", Path.Combine(commandFolder, "..."));
        }

        /// <summary>
        /// Return the commands XML folder
        /// </summary>
        private string GetCommandFolder()
        {
            // Subst expands environment tokens in the configured folder before it is used as a
            // local path.
            return Config.Environment.Subst((string)Parameters[PARAM_COMMANDS_FOLDER]);
        }

        /// <summary>
        /// Clean up jobs.
        /// </summary>
        private void CleanJobs()
        {
            // The unboxing casts need int values in the settings; a value stored as another type
            // throws InvalidCastException.
            int cleanUpJobHours = (int) this.Parameters[PARAM_HOURS_JOB];
            int cleanPendingJobHours = (int) this.Parameters[PARAM_HOURS_TO_KEEP_PENDING_JOBS];

            // Both cut-offs are in UTC; with 48 hours to keep and a UTC time of noon, the cut-off
            // is noon two days earlier.
            DateTime cleanJobTimeUtc = DateTime.UtcNow - TimeSpan.FromHours(cleanUpJobHours);
            DateTime cleanPendingJobTimeUtc = DateTime.UtcNow - TimeSpan.FromHours(cleanPendingJobHours);
            // CleanJob takes the same lock again; Monitor locks are re-entrant on one thread, so
            // the nested lock does not block.
            lock (m_Jobs)
            {
                foreach (IJob job in Jobs)
                {
                    // A job counts as finished at ProcessedAt plus ProcessingTime. For example,
                    // with 48 hours to keep, a job done 49 hours ago is removed; a job that has
                    // not run yet (ProcessedAt unset) is not.
                    DateTime processedUntil = job.ProcessedAt + job.ProcessingTime;
                    if (DateTime.MinValue != job.ProcessedAt && processedUntil.IsEarlierThan(cleanJobTimeUtc))
                        CleanJob(job);

                    // clean pending jobs.
                    if (JobState.Pending == job.State && job.CreatedAt.IsEarlierThan(cleanPendingJobTimeUtc))
                    {
                        // Pending age is measured from CreatedAt, so a job that has waited longer
                        // than the pending limit is removed even though it never ran.
                        Log.WarningCtx(LOG_CTX, "A Job {0} was found to be in state pending for more than {1} hours. It has been cleaned.", job.ID, cleanPendingJobHours);
                        CleanJob(job);
                    }
                }

                // delete orphan job results (job results for which jobs that don't exist anymore)
                SortedSet<Guid> jobIDs = new SortedSet<Guid>(Jobs.Select(job => job.ID));
                // Locks are always taken m_Jobs first, then m_JobResults, in this method.
                lock (m_JobResults)
                {
                    // ToArray takes a snapshot first, because removing from m_JobResults while the
                    // Where query still enumerates it would throw.
                    IJobResult[] jobResultsToRemove = m_JobResults.Where(jobResult => !jobIDs.Contains(jobResult.JobId)).ToArray();
                    foreach (IJobResult jobResult in jobResultsToRemove)
                        m_JobResults.Remove(jobResult);
                }
            }

        }

        /// <summary>
        /// Remove a job and clean up its files.
        /// </summary>
        /// <param name="job">Job to remove.</param>
        private void CleanJob(IJob job)
        {
            lock(m_Jobs)
            {
                // Matching is by ID rather than by reference, because m_Jobs stores priority-job
                // pairs; the deferred query is evaluated by both Count and First.
                IEnumerable<KeyValuePair<JobPriority, IJob>> jobsToRemove =
                m_Jobs.Where(j =>j.Value.ID.Equals(job.ID));

                // Only the first matching pair is removed; if none matches, nothing is removed
                // from the list but the file cleanup below still runs.
                if (jobsToRemove.Count() > 0)
                {
                    this.m_Jobs.Remove(jobsToRemove.First());
                }
            }
            

            // Runs outside the lock, so removing the job's transferred files does not block other
            // threads that use m_Jobs.
            FileTransferService.CleanJobFiles(Config, job, Log);
        }

        /// <summary>
        /// Load all CommandRunner tasks.
        /// </summary>
        private void LoadCommandSubTasks(bool syncCommandFolder)
        {
            // The list is replaced before the folder check, so a missing folder leaves no
            // sub-tasks, while the early return keeps the previous MonitoredPaths.
            Tasks = new List<CommandRunnerSubTask>();
            String commandFolder = GetCommandFolder();
            if (!Directory.Exists(commandFolder))
            {
                Log.ErrorCtx(LOG_CTX, "Command directory does not exist {0}", commandFolder);
                return;
            }

            // The sync runs before the listing, so XML files just submitted to the command folder
            // are loaded on this pass.
            if (syncCommandFolder)
                SyncCommandFolder(commandFolder);

            String filePattern = "*.xml";
            Log.MessageCtx(LOG_CTX, "Loading {0} in command folder {1}", filePattern, commandFolder);

            DirectoryInfo di = new DirectoryInfo(commandFolder);
            // GetFiles with a pattern searches the top directory only; XML files in subfolders are
            // not loaded.
            IEnumerable<FileInfo> fis = di.GetFiles(filePattern);
            Log.MessageCtx(LOG_CTX, "{0} files matching pattern {1} found in {2}", fis.Count(), filePattern, commandFolder);

            foreach (FileInfo fi in fis)
            {
                String filename = fi.FullName;
                try
                {
                    XDocument xdocCommand = XDocument.Load(fi.FullName);
                    // Only task elements directly under a root tasks element count; a well-formed
                    // file with another layout yields zero sub-tasks without an error.
                    IEnumerable<XElement> xmlTasks = xdocCommand.XPathSelectElements("/tasks/task");
                    Log.MessageCtx(LOG_CTX, "\tLoaded {0} subtasks in {1}", xmlTasks.Count(), fi.FullName);

                    // xmlTasks is a lazy query, so Count and ElementAt walk it again on each pass;
                    // n + 1 in the log gives the one-based position.
                    for (int n = 0; n < xmlTasks.Count(); ++n)
                    {
                        XElement xmlTask = xmlTasks.ElementAt(n);
                        // Each sub-task gets the host's CommandOptions and reads its settings from
                        // its own task element.
                        CommandRunnerSubTask task = new CommandRunnerSubTask(this.Options, xmlTask);
                        this.Tasks.Add(task);
                        Log.MessageCtx(LOG_CTX, "\t\tAdded SubTask {0}/{1} : {2}", n + 1, xmlTasks.Count(), task.Name);
                    }
                }
                catch (XmlException xmlEx)
                {
                    // Only XmlException is caught here; a bad file is skipped and the rest still
                    // load, while any other exception leaves Update.
                    Log.ExceptionCtx(LOG_CTX, xmlEx, "Invalid xml file {0} will be ignored.", filename);
                    continue;
                }
            }

            ((List<String>)this.MonitoredPaths).Clear();
            // The HashSet drops monitor paths shared by several sub-tasks. MonitoredPaths is
            // cleared and refilled through a cast to List<String>, so the base collection must be
            // that type; only paths that map to a depot file are kept.
            ISet<String> pathsToMonitor = new HashSet<string>();
            foreach (CommandRunnerSubTask task in this.Tasks.Where(t=>null != t.MonitorPaths))
                pathsToMonitor.AddRange(task.MonitorPaths);

            // Convert the monitor paths to file mappings.
            FileMapping[] fms = FileMapping.Create(P4, pathsToMonitor.ToArray());

            
            ((List<String>)this.MonitoredPaths).AddRange(fms.Where(fm => fm.Mapped).Select(fm => fm.DepotFilename));
            Log.MessageCtx(LOG_CTX, "Added {0} monitoring paths", this.MonitoredPaths.Count());
            Log.MessageCtx(LOG_CTX, "Loaded {0} Command Runner Tasks", this.Tasks.Count);
        }

        /// <summary>
        /// Returns the number of sub-tasks that matched at least one file in the changelist, not a
        /// count of files.
        /// </summary>
        private int CreateJobsForChangelist(Changelist changelist)
        {
            int consumedFiles = 0;

            foreach(CommandRunnerSubTask task in Tasks.Where(t => null != t.MonitorPaths))
            {
                ICollection<String> monitoredFilenames = new List<String>();                
                foreach (String p in task.MonitorPaths)
                {
                    // Lowercasing only affects the search for the marker; the extension is later
                    // cut from the original path p at the same index.
                    String processedPath = p.ToLower();

                    // Need to check for this because we now use filemappings to determine when to trigger a job, so we're going to get a lot more matches
                    int endOfPath = processedPath.IndexOf(P4_PATH_END);
                    // An index of 0 or -1 both count as no marker, so a path that starts with the
                    // marker is used whole.
                    if (endOfPath > 0)
                    {
                        processedPath = processedPath.Substring(0, endOfPath);
                    }

                    // Maps the cut path to its depot name; FirstOrDefault yields null when nothing
                    // comes back, and that monitor path is then skipped.
                    FileMapping fp = FileMapping.Create(P4, new string[] {processedPath}).FirstOrDefault();
                    if (null != fp)
                    {
                        if (endOfPath > 0)
                        {
                            // Text after the marker is a required ending; for example,
                            // "c:\proj\assets\....xml" gives the prefix "c:\proj\assets" and the
                            // ending ".xml".
                            if (p.Length > endOfPath + P4_PATH_END.Length)
                            {
                                // A command with an extension was given we need to get that sorted out                              
                                String ext = p.Substring(endOfPath + P4_PATH_END.Length);

                                // Both tests ignore case, so with depot prefix
                                // "//depot/proj/assets" and ending ".xml", the changelist file
                                // "//depot/proj/assets/a.XML" matches.
                                var temp = from f in changelist.Files
                                           where f.StartsWith(fp.DepotFilename, StringComparison.CurrentCultureIgnoreCase) && f.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase)
                                           select (f);
                                
                                monitoredFilenames.AddRange(temp);
                            }
                            else
                            {
                                // With nothing after the marker, every changelist file under the
                                // mapped prefix counts.
                                var temp = from f in changelist.Files
                                           where f.StartsWith(fp.DepotFilename, StringComparison.CurrentCultureIgnoreCase)
                                           select (f);
                                // This is most likely the commands directory so we need to monitor all the files in that directory - add all of them to the array
                                monitoredFilenames.AddRange(temp);
                            }
                           
                        }
                        else
                        {
                            // A path without the marker is also a prefix match, so files in its
                            // subfolders count too.
                            var temp = from f in changelist.Files
                                       where f.StartsWith(fp.DepotFilename, StringComparison.CurrentCultureIgnoreCase)
                                       select (f);

                            monitoredFilenames.AddRange(temp);
                        }

                    }                   
                }

                // Sub-tasks with no matching file in this changelist get no job.
                if (monitoredFilenames.Any())
                {
                    // The matched names are mapped again, and their depot names become the job's
                    // file list.
                    FileMapping[] files = FileMapping.Create(P4, monitoredFilenames.ToArray());
                    ICollection<String> changeListFilenames = new List<String>();
                    files.ForEach(fm => changeListFilenames.Add(fm.DepotFilename));

                    // Every matched file came from one of the monitor paths, so this holds
                    // whenever the block is reached.
                    if (task.MonitorPaths.Count > 0)
                    {
                        ICollection<String> prebuildCommands = new List<String>();
                        // Command infos are flattened with ToString; Associated later compares
                        // these strings in order with SequenceEqual to decide whether jobs may be
                        // merged.
                        foreach (CommandRunnerJobInfo commandInfo in task.PrebuildCommands)
                            prebuildCommands.Add(commandInfo.ToString());

                        ICollection<String> postbuildCommands = new List<String>();
                        foreach (CommandRunnerJobInfo commandInfo in task.PostBuildCommands)
                            postbuildCommands.Add(commandInfo.ToString());
                        // If prebuild commands exist they must have a lifespan of the actual command job and be copied across
                        CommandRunnerJob commandRunnerJob = new CommandRunnerJob(task.Name, task.Options.Branch, changelist, task.SkipConsume, task.Commands, changeListFilenames, task.MonitorPaths, prebuildCommands, postbuildCommands, true, task.TargetDir, task.PublishDir, task.TargetRegex);
                        Log.MessageCtx(LOG_CTX, "\tCreating CommandRunner job ({0,-40} - {1,-15} - {2})", commandRunnerJob.CommandName, commandRunnerJob.BranchName, commandRunnerJob.ID);
                        // Update still holds the m_Jobs lock here, so the job is enqueued under
                        // that lock.
                        this.EnqueueJob(commandRunnerJob);
                    }

                    // Counts the sub-task, not the number of its matched files.
                    consumedFiles++;
                }
            }

            return consumedFiles;
        }

        #endregion // Private members

        #region MonitoringTaskBase Overridden Methods

        /// <summary>
        /// Update changelists objects.
        /// </summary>
        public override void Update()
        {
            // Old jobs are cleaned before new ones are created, so stale entries don't take part
            // in later merging.
            CleanJobs();
            // The sync flag is optional; a missing key means the command folder is read without a
            // Perforce sync.
            bool syncCommandFolder = Parameters.ContainsKey(PARAM_SYNC_SUBTASKS) && (bool)Parameters[PARAM_SYNC_SUBTASKS];
            LoadCommandSubTasks(syncCommandFolder);

            // GetSubmittedChangelists comes from the base class, and its result is enumerated more
            // than once below.
            IEnumerable<Changelist> submittedChangelists = GetSubmittedChangelists();
            if (submittedChangelists.Count() > 0)
            {
                // Records the highest number returned; for changelists 101, 105 and 103 it stores
                // 105.
                this.MaximumChangelist = submittedChangelists.Select(changelist => changelist.Number).Max();
            }

            int consumedChangeLists = 0;

            // The lock spans the whole loop, so job creation for all changelists can't interleave
            // with cleaning or merging on other threads.
            lock (m_Jobs)
            {
                foreach (Changelist changelist in submittedChangelists)
                {
                    Log.MessageCtx(LOG_CTX, "Considering changelist #{0} submitted by '{1}' at {2}, which contains {3} files",
                                   changelist.Number, changelist.Username, changelist.Time.ToString(), changelist.Files.Count());

                    // Empty changelists occasionally occur (perhaps jobless changelists?), which cause the job process to fail.
                    if (changelist.Files.Count() == 0)
                    {
                        // Empty changelists get no jobs.
                        Log.WarningCtx(LOG_CTX, "Empty changelist {0}: {1}.  Ignoring.", changelist.Number, changelist.Description);
                        continue;
                    }

                    // Adds the number of sub-tasks that got a job from this changelist.
                    consumedChangeLists += CreateJobsForChangelist(changelist);
                }
            }
        }

        public override IJob GetSuitableJob(String machinename)
        {            
            // The base-class check can refuse the machine before any sub-task is examined.
            if (!CanGetSuitableJob(machinename))
                return null;

            lock (Tasks)
            {
                // The Machine comparison is exact and case-sensitive, unlike the local-machine
                // check further down.
                IList<CommandRunnerSubTask> machineTasks = this.Tasks.Where(t => t.Machine == machinename).ToList();

                // The first pending CommandRunnerJob in PendingJobs order whose command belongs to
                // one of this machine's sub-tasks is the one handed out.
                foreach (CommandRunnerJob job in PendingJobs.Where(j => j is CommandRunnerJob))
                {                    

                   if (machineTasks.Any(t => t.Name == job.CommandName))
                   {                       
                       // A negative SkipConsume means the job is never merged; zero or more lets
                       // ConsumeJobs try to combine it first.
                       if (job.SkipConsume >= 0)
                        {                            
                           // Passing the job makes it the only anchor; its partners may be any
                           // consumable pending job, and a merged job is enqueued.
                           int consumedJobCount = ConsumeJobs(job);                            

                           if (consumedJobCount > 0)
                            {
                                // The merged job is looked up through the anchor's
                                // ConsumedByJobID; Single throws unless exactly one pending job
                                // has that ID.
                                IJob consumingJob = PendingJobs.Single(j => j.ID == job.ConsumedByJobID);
                                Log.MessageCtx(LOG_CTX, "Instead of giving out job {0} we have combined {1} jobs and will give {2} to {3}",
                                    job.ID, consumedJobCount, consumingJob.ID, machinename.ToLower());
                            

                                // The requester gets the merged job, which carries the triggers of
                                // all jobs combined.
                                return consumingJob;
                            }
                            else
                            {
                                // No partner was found, so the original job goes out unchanged.
                                return job;
                            }
                        }
                       else
                       {
                            return job;
                       }
                   }
                }

                // Give out jobs meant for execution on local server if no specific target machines.
                if(machinename.Equals(Environment.MachineName, StringComparison.CurrentCultureIgnoreCase))
                {                    
                    // The second pass uses sub-tasks with no machine set and follows the same
                    // merge-or-return rules as the first.
                    machineTasks = Tasks.Where(t => String.IsNullOrEmpty(t.Machine)).ToList();
                    foreach (CommandRunnerJob job in PendingJobs.Where(j => j is CommandRunnerJob))
                    {                       
                        if (machineTasks.Any(t => t.Name == job.CommandName))
                        {
                            
                            if (job.SkipConsume >= 0)
                            {
                                int consumedJobCount = ConsumeJobs(job);

                                if (consumedJobCount > 0)
                                {
                                    IJob consumingJob = PendingJobs.Single(j => j.ID == job.ConsumedByJobID);
                                    Log.MessageCtx(LOG_CTX, "Instead of giving out job {0} we have combined {1} jobs and will give {2} to {3}",
                                        job.ID, consumedJobCount, consumingJob.ID, machinename.ToLower());
                            

                                    return consumingJob;
                                }
                                else
                                {
                                    return job;
                                }
                            }
                            else
                            {
                                return job;
                            }                           
                        }                        
                    }
                }                     
            }

            // Null means no pending job fits this machine.
            return null;
        }

        public string GetJobManagementFile()
        {
            // Expands environment tokens in the dispatch scheme path; the key must exist in
            // Parameters.
            return Config.Environment.Subst((String)Parameters[PARAM_DISPATCH_SCHEME_FILE]);
        }

        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            IJob completedJob = job;
            // Update jobs that were consumed by this job
            IEnumerable<IJob> consumedJobs = Jobs.Where(j => j.ConsumedByJobID == job.ID);
            foreach (IJob consumedJob in consumedJobs)
            {
                // Copying ProcessedAt and ProcessingTime lets CleanJobs age the merged jobs by the
                // same end time as the job that ran them.
                consumedJob.CompletedAt = completedJob.CompletedAt;
                consumedJob.ProcessedAt = completedJob.ProcessedAt;
                consumedJob.ProcessingTime = completedJob.ProcessingTime;
            }

            // The base handling runs after the merged jobs are updated.
            base.JobCompleted(completedJob, jobResults);
        }

        #endregion // MonitoringTaskBase Overridden Methods

        #region IMonitoringTask interface implementation

        /// <summary>
        /// True if the job is a command runner job and if the job requires notification.
        /// </summary>
        /// <param name="job"></param>
        public override bool PostJobNotificationRequired(IJob job)
        {
            // Jobs of any other type never trigger notifications from this task.
            if (!(job is CommandRunnerJob))
                return false;

            CommandRunnerJob commandRunnerJob = job as CommandRunnerJob;
            return commandRunnerJob.RequiresPostJobNotification;
        }

        /// <summary>
        /// Sends bug and email notifications for a completed job.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="jobResults"></param>
        public override void SendPostJobNotifications(IJob job, IEnumerable<IJobResult> jobResults, Uri workerUri, Guid workerGuid, string logFilename)
        {
            CommandRunnerJob commandJob = job as CommandRunnerJob;
            FileMapping[] triggeringFiles = new FileMapping[0];
            // Triggering files are mapped only if a Perforce connection is made; otherwise the
            // array stays empty for the recipient checks.
            IEnumerable<string> arrTriggeringFilenames = TriggerHelper.TriggeringFiles(job.Trigger);
            // A separate connection is opened here and disposed when the using block ends.
            using (P4 p4 = Config.Project.SCMConnect())
            {
                if (null != p4)
                    triggeringFiles = FileMapping.Create(p4, arrTriggeringFilenames.ToArray());
            }

            // select right command.
            CommandRunnerSubTask task = Tasks.Where(t => t.Name == commandJob.CommandName).FirstOrDefault();
            // Recipients come from the sub-task with the job's command name; if that sub-task is
            // no longer loaded, the list stays empty and the bug notification is still sent.
            List<IEmailRecipient> sendList = new List<IEmailRecipient>();
            if (null != task)
            foreach (IEmailRecipient addressee in task.Notifications)
            {
                if (NotificationRequired(job, addressee, triggeringFiles))
                    sendList.Add(addressee);
            }

            try
            {
                // Bug notifications go first so their IDs can be put in the email; a failure in
                // either step is logged with the recipient names and emails and does not leave the
                // method.
                IEnumerable<uint> bugIds = PostJobBugNotification(job, jobResults, workerUri, workerGuid, logFilename);
                PostJobEmailNotification(sendList, bugIds, job, jobResults, workerUri, workerGuid, logFilename);
            }
            catch (System.Exception ex)
            {
                StringBuilder recipientDetails = new StringBuilder();
                foreach (IEmailRecipient recipient in sendList)
                {
                    // Name and email of each recipient are written to the error log entry.
                    recipientDetails.Append(String.Format("Name :{0}", recipient.Name));
                    recipientDetails.Append(String.Format("Email :{0}", recipient.Email));
                }
                
                Log.ToolExceptionCtx(LOG_CTX, ex, "Error sending post job notification to {0}", recipientDetails.ToString());
            }            
        }

        /// <summary>
        /// Creates and sends the email post main notification
        /// </summary>
        /// <param name="sendList"></param>
        /// <param name="job"></param>
        /// <param name="jobResults"></param>
        /// 
        protected override void PostJobEmailNotification(IEnumerable<IEmailRecipient> sendList, IEnumerable<uint> bugIds, IJob job, IEnumerable<IJobResult> jobResults, Uri workerUri, Guid workerGuid, string logFilename)
        {
            // Stays empty unless the job succeeded, so failed jobs are reported without history.
            IEnumerable<IJob> history = new List<IJob>();
            // For example, with associated jobs sorted newest first as Success, Success, Failed,
            // TakeWhile keeps the first two.
            if (job.State == JobState.Success)
            {
                // we collect the most recent associated jobs that share this job's state
                history = Jobs.OrderByDescending(j => j.ProcessedAt).Where(j => Associated(job, j)).TakeWhile(j => j.State == job.State);
            }

            CommandRunnerJob commandRunnerJob = (job as CommandRunnerJob);
            IEmailNotification notification = new JobPostNotification(job, history, jobResults, Log, workerUri, workerGuid, Options, bugIds, true, 20, commandRunnerJob.BranchName, commandRunnerJob.CommandName);
            // EmailRedirects from the base class is passed with the recipient list to Send.
            notification.Send(sendList, EmailRedirects);
        }

        #endregion // IMonitoringTask Interface Implementation

        #region Private methods for Job Consuming

        /// <summary>
        /// Combine pending jobs that can bind together into new consuming jobs.
        /// </summary>
        /// <returns>Number of jobs consumed.</returns>
        private int ConsumeJobs(IJob jobToConsume = null)
        {
            // jobCount counts original jobs merged away and is returned; consumedJobCount counts
            // the new merged jobs and is only logged.
            int jobCount = 0;
            int consumedJobCount = 0;

            lock(m_Jobs)
            {
                // Pending, consumable jobs that are not consumed yet, oldest first.
                IEnumerable<CommandRunnerJob> pendingJobs =
                    Jobs.OfType<CommandRunnerJob>().Where(j => (j.State == JobState.Pending)).Where(j => j.SkipConsume >= 0).Where(j => j.ConsumedByJobID == Guid.Empty).OrderBy(j=>j.CreatedAt);

                // Both queries are deferred, so each pass over them reads the current state of
                // Jobs.
                IEnumerable<CommandRunnerJob> candidateJobs = pendingJobs;

                // If we've ask to consume a specific job
                if (null != jobToConsume)
                {
                    // Only CommandRunnerJob instances can be merged; any other type returns 0 at
                    // once.
                    if(!(jobToConsume is CommandRunnerJob))
                    {
                        Log.ErrorCtx(LOG_CTX, "Cannot consume jobs of this type {0} : {1}", jobToConsume.ID, jobToConsume.GetType());
                        return 0;
                    }

                    // The given job must itself be pending, have a non-negative SkipConsume and
                    // not be merged yet.
                    if(!candidateJobs.Contains(jobToConsume))
                    {
                        Log.ErrorCtx(LOG_CTX, "Job {0} was asked to be consumed but this is not a candidate job", jobToConsume.ID);
                        return 0;
                    }

                    // Narrows only the anchors to the one job; its partners are still drawn from
                    // all pending jobs.
                    candidateJobs = new List<CommandRunnerJob>( new CommandRunnerJob[] { (CommandRunnerJob)jobToConsume });
                }

                // Tracks jobs merged on this call so that no job lands in two merged jobs.
                ISet<CommandRunnerJob> allJobsConsumed = new HashSet<CommandRunnerJob>();
                int jobBindingChecked = 0;
                foreach (CommandRunnerJob bindingJob1 in candidateJobs)
                {
                    if (!allJobsConsumed.Contains(bindingJob1))
                    {
                        // Partners exclude the anchor and any job already merged on this call.
                        IEnumerable<CommandRunnerJob> candidateBindingJobs = pendingJobs.Where(j => j != bindingJob1 && !allJobsConsumed.Contains(j));                        

                        ISet<CommandRunnerJob> bindingJobs = new HashSet<CommandRunnerJob>();
                        foreach (CommandRunnerJob bindingJob2 in candidateBindingJobs)
                        {
                            ++jobBindingChecked;

                            // Each partner is tested against the anchor only, not against the
                            // other partners; the anchor joins the group once any partner binds.
                            if (CanBind(bindingJob1, bindingJob2))
                            {
                                bindingJobs.Add(bindingJob1);
                                bindingJobs.Add(bindingJob2);
                                Log.DebugCtx(LOG_CTX, "Job pair can bind ({0} {1})", bindingJob1.ID, bindingJob2.ID);
                            }
                        }

                        if (bindingJobs.Any())
                        {
                            // CanBind makes SkipConsume equal across the group, so any member
                            // gives the threshold; with 3, anchor plus one partner (2 jobs) is not
                            // merged, anchor plus two (3 jobs) is.
                            int skipCount = bindingJobs.First().SkipConsume;
                            if (bindingJobs.Count() >= skipCount)
                            {
                                // Lets bind!
                                Log.MessageCtx(LOG_CTX, " ");
                                Log.MessageCtx(LOG_CTX, "==================================");
                                Log.MessageCtx(LOG_CTX, "=== Consuming up to {0,5} jobs ===", bindingJobs.Count());
                                Log.MessageCtx(LOG_CTX, "==================================");

                                IEnumerable<CommandRunnerJob> consumedJobs;
                                // Bind creates and enqueues the merged job and reports which jobs
                                // it takes.
                                CommandRunnerJob consumingJob = Bind(bindingJobs, out consumedJobs);
                                if (null != consumingJob)
                                {
                                    if (bindingJobs.Count() != consumedJobs.Count())
                                        Log.WarningCtx(LOG_CTX, "Only {0} jobs were consumed out of {1} jobs.", consumedJobs.Count(), bindingJobs.Count());

                                    // Marks these jobs so later anchors skip them as partners.
                                    allJobsConsumed.UnionWith(consumedJobs);

                                    foreach (CommandRunnerJob consumedJob in consumedJobs)
                                    {
                                        Log.MessageCtx(LOG_CTX, "=== {0} is now skipped consumed", consumedJob.ID);
                                        // GetSuitableJob later finds the merged job through each
                                        // merged job's ConsumedByJobID.
                                        consumedJob.SetConsumed(consumingJob);
                                        ++jobCount;
                                    }
                                    Log.MessageCtx(LOG_CTX, "=== {0} jobs consumed by job {1}", consumedJobs.Count(), consumingJob.ID);
                                    Log.MessageCtx(LOG_CTX, "==================================");
                                    Log.MessageCtx(LOG_CTX, " ");
                                    ++consumedJobCount;
                                }
                                else
                                {
                                    Log.ErrorCtx(LOG_CTX, "No consuming jobs created.");
                                }
                            }

                        }
                    }
                }
                Log.MessageCtx(LOG_CTX, "{0} job bindings checked during Codebuilder2 ConsumeJobs", jobBindingChecked);
            } // lock

            if (jobCount > 0)
            {                
                Log.MessageCtx(LOG_CTX, " ");
                Log.MessageCtx(LOG_CTX, "=== {0} Total jobs consumed into {1} new jobs ===", jobCount, consumedJobCount);
                Log.MessageCtx(LOG_CTX, " ");

                // The job store is saved only when at least one job was merged.
                Save();
            }
            // Returns merged original jobs, not new jobs; GetSuitableJob treats any positive value
            // as a merged job existing.
            return jobCount;
        }

        /// <summary>
        /// Can these two jobs bind together?
        /// </summary>
        /// <param name="job1"></param>
        /// <param name="job2"></param>
        private bool CanBind(CommandRunnerJob job1, CommandRunnerJob job2)
        {
            // Only associated jobs of the same project and branch with changelist triggers bind.
            if (!job1.ProjectName.Equals(job2.ProjectName, StringComparison.CurrentCultureIgnoreCase))
                return false;

            // Ignores case here, but Associated compares BranchName exactly, so only an exact
            // match passes both checks.
            if (!job1.BranchName.Equals(job2.BranchName, StringComparison.CurrentCultureIgnoreCase))
                return false;

            // SkipConsume must be non-negative and equal on both jobs; ConsumeJobs relies on this
            // when it reads the threshold from any group member.
            if (job1.SkipConsume < 0)
                return false;

            if (job2.SkipConsume < 0)
                return false;

            if (job1.SkipConsume != job2.SkipConsume)
                return false;

            // Only changelist-triggered jobs merge, since the merged job combines their triggers.
            if (!(job1.Trigger is IChangelistTrigger))
                return false;

            if (!(job2.Trigger is IChangelistTrigger))
                return false;

            // String != compares values, so equal regex text passes.
            if (job1.TargetRegex != job2.TargetRegex)
                return false;

            // The remaining field checks are shared with the email history through Associated.
            if (!Associated(job1, job2))
                return false;

            return true;
        }

        /// <summary>
        /// Also decides which earlier jobs count as the same job's history in
        /// PostJobEmailNotification.
        /// </summary>
        public override bool Associated(IJob job1, IJob job2)
        {
            if (!(job1 is CommandRunnerJob))
                return false;

            if (!(job2 is CommandRunnerJob))
                return false;

            CommandRunnerJob cbjob1 = (CommandRunnerJob)job1;
            CommandRunnerJob cbjob2 = (CommandRunnerJob)job2;
            if (cbjob1.Role != cbjob2.Role)
                return false;

            // The exact comparisons on branch, command, target dir and publish dir ensure that
            // Bind's Distinct().Single() finds one value for each.
            if (cbjob1.BranchName != cbjob2.BranchName)
                return false;

            if (cbjob1.CommandName != cbjob2.CommandName)
                return false;

            if (cbjob1.TargetDir != cbjob2.TargetDir)
                return false;

            if (cbjob1.PublishDir != cbjob2.PublishDir)
                return false;

            if (cbjob1.RequiresPostJobNotification != cbjob2.RequiresPostJobNotification)
                return false;

            if (job1.PrebuildCommands == null)
            {
                if (job2.PrebuildCommands != null && !job2.PrebuildCommands.Any()) return false;
            }
            else
            {
                if (job2.PrebuildCommands == null)
                {
                    if (!job1.PrebuildCommands.Any()) return false;
                }
                else
                {

                    // SequenceEqual compares element by element in order, so the same commands in
                    // a different order do not match.
                    if (!Enumerable.SequenceEqual(job1.PrebuildCommands, job2.PrebuildCommands)) return false;
                }
            }

            if (job1.PostbuildCommands == null)
            {
                if (job2.PostbuildCommands != null && !job2.PostbuildCommands.Any()) return false;
            }
            else
            {
                if (job2.PostbuildCommands == null)
                {
                    if (!job1.PostbuildCommands.Any()) return false;
                }
                else
                {

                    if (!Enumerable.SequenceEqual(job1.PostbuildCommands, job2.PostbuildCommands)) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Candidate (consuming) job.
        /// </summary>
        /// <param name="jobsToConsume"></param>
        /// <param name="jobsConsumed"></param>
        private CommandRunnerJob Bind(IEnumerable<CommandRunnerJob> jobsToConsume, out IEnumerable<CommandRunnerJob> jobsConsumed)
        {
            // Get lowest common job properties to create consuming job.
            String commandName = jobsToConsume.Select(j => j.CommandName).Distinct().Single();
            // Single throws InvalidOperationException if members differ; CanBind checks each
            // partner against the same anchor, so all members share these values.
            String branchName = jobsToConsume.Select(j => j.BranchName).Distinct().Single();

            String targetDir = jobsToConsume.Select(j => j.TargetDir).Distinct().Single();
            String publishDir = jobsToConsume.Select(j => j.PublishDir).Distinct().Single();
            String targetRegex = jobsToConsume.Select(j => j.TargetRegex).Distinct().Single();
            


            // The merged job carries every member's trigger, so it covers all of their
            // changelists.
            IEnumerable<ITrigger> triggers = jobsToConsume.Select(j => j.Trigger);

            // HashSet order is not defined, so any member may be first; Associated has already
            // checked that its prebuild and postbuild lists match the anchor's.
            CommandRunnerJob firstJob = jobsToConsume.First();            
            IEnumerable<String> prebuildCommands = firstJob.PrebuildCommands;
            IEnumerable<String> postbuildCommands = firstJob.PostbuildCommands;
            IEnumerable<String> labels = firstJob.Labels;
            IEnumerable<CommandRunnerJobInfo> commands = firstJob.Commands;

            // Derive project and branch.
            IProject project;
            IBranch branch;
            // Project and branch come from the first job; on failure jobsConsumed is null and
            // ConsumeJobs logs an error without marking any job.
            if (!firstJob.GetProjectAndBranch(Options, Log, out project, out branch))
            {
                Log.ErrorCtx(LOG_CTX, "Job binding: Couldn't derive project and branch for codebuilder job");
                jobsConsumed = null;
                return null;
            }

            // Create job.
            CommandRunnerJob job = new CommandRunnerJob(commandName, branch, triggers, commands, prebuildCommands, postbuildCommands, true, targetDir, publishDir, targetRegex, Guid.NewGuid(), DateTime.UtcNow);

            // Create/save job.
            if (null != job)
            {
                // Enqueued at once, so the merged job is in PendingJobs before GetSuitableJob
                // looks it up with Single.
                EnqueueJob(job);
            }

            // Every input job counts as merged into the new job.
            jobsConsumed = jobsToConsume;
            return job;
        }
        #endregion // Private methods for Job Consuming
    }
} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
