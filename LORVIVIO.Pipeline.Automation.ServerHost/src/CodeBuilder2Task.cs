/*
 * Watches monitored depot paths for submitted changelists, turns the relevant files into
 * CodeBuilder2 build jobs, hands those jobs to client machines according to a dispatch scheme, and
 * merges compatible pending jobs into single consuming jobs. Each Update cycle first prunes old
 * jobs, then reloads the settings file, the monitoring locations, the label data and the dispatch
 * data before it looks at new changelists. Assigning a job to a client goes through the dispatch
 * groups registered for that machine and the SolutionItem entries inside them. Before a matching
 * job is handed out, ConsumeJobs may bind it with other compatible pending jobs into a new job,
 * and that new job is returned instead. The job collection is guarded by locking m_Jobs, and
 * dispatch data by locking DispatchScheme; where both are held, DispatchScheme is taken first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.JobFactories;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.ServerHost.Services;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Base.Collections;
using P4API;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    /// <summary>
    /// Monitoring task for CodeBuilder2: it creates jobs from changelists, dispatches them per
    /// machine through solution items, and merges jobs that share project, branch, build settings
    /// and command lists.
    /// </summary>
    internal class CodeBuilder2Task : MonitoringTaskBase
    {
        #region Constants

        /// <summary>
        /// Task name.
        /// </summary>
        private static readonly String NAME = "Code Builder 2";

        /// <summary>
        /// Task description.
        /// </summary>
        private static readonly String DESC = "Code Builder 2 monitoring task.";

        /// <summary>
        /// Context string passed to every log call in this task so its messages can be filtered
        /// together.
        /// </summary>
        private static readonly String LOG_CTX = "Automation:CodeBuilder2Task";

        /// <summary>
        /// Parameter keys.
        /// </summary>
        private static readonly String PARAM_MONITOR_PATH_FILE = "Path Monitoring File";
        /// <summary>
        /// Each key below is looked up in the Parameters dictionary loaded from the task settings
        /// XML; reads such as the casts in CleanJobs assume the key exists and holds the expected
        /// type.
        /// </summary>
        private static readonly String PARAM_EMAIL_NOTIFICATIONS_FILE = "Notifications File";
        /// <summary>
        /// Key for the label data file path, which is expanded through the environment substitution
        /// in GetLabelDataFile.
        /// </summary>
        private static readonly String PARAM_LABEL_FILE = "Label File";
        /// <summary>
        /// Key for the dispatch scheme file path, read through GetJobManagementFile both at
        /// construction and on every Update.
        /// </summary>
        private static readonly String PARAM_DISPATCH_SCHEME_FILE = "Dispatch Scheme File";
        /// <summary>
        /// Read as an int in CleanJobs; finished jobs older than this many hours since they ended
        /// are removed.
        /// </summary>
        private static readonly String PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";
        /// <summary>
        /// Read as an int in CleanJobs; pending jobs created more than this many hours ago are
        /// removed.
        /// </summary>
        private static readonly String PARAM_HOURS_TO_KEEP_PENDING_JOBS = "Hours to Keep Pending Jobs";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Dispatch groups and their solution items; also used as the lock object whenever they are
        /// read or reloaded.
        /// </summary>
        public DispatchScheme DispatchScheme { get; set; }

        /// <summary>
        /// Last write time of the monitoring file seen by LoadMonitoringLocations, used to decide
        /// whether to log the monitored paths again.
        /// </summary>
        private DateTime MonitoringFileLastModified { get; set; }

        #endregion // Properties

        #region Constructor(s)



        /// <summary>
        /// Convenience constructor that passes a single empty-string location to the main
        /// constructor.
        /// </summary>
        public CodeBuilder2Task(CommandOptions options)
            : this(new String[] { String.Empty }, options)
        {
        }


        /// <summary>
        /// Constructor; loads parameters, monitoring locations and the dispatch scheme.
        /// </summary>
        public CodeBuilder2Task(IEnumerable<String> locations, CommandOptions options)
            : base(NAME, DESC, CapabilityType.CodeBuilder2, locations, options)
        {
            // Load parameters.
            String filename = GetSettingsFilename();
            // Parameters must be loaded before LoadMonitoringLocations and GetJobManagementFile
            // run, since both read their file paths from this dictionary.
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref parameters);
            this.Parameters = parameters;

            // Starting from MinValue makes the first load log the monitored paths but skip the
            // "may have been modified" banner.
            this.MonitoringFileLastModified = DateTime.MinValue;
            // Fills MonitoredPaths; this can throw ArgumentException if the configured branch is
            // missing from the core project.
            LoadMonitoringLocations();

            // Built last because it needs the dispatch scheme file path from the parameters loaded
            // above.
            this.DispatchScheme = new DispatchScheme(this.Config, options, this.Log, GetJobManagementFile());
        }

        #endregion // Constructor(s)

        #region IMonitoringTask Interface Methods

        /// <summary>
        /// Task entry point; invoked once per monitoring cycle.
        /// </summary>
        public override void Update()
        {
            // Clean out the jobs that are completed.
            CleanJobs();

            // Load parameters.
            String filename = GetSettingsFilename();
            // A new dictionary is loaded on every cycle, so edits to the settings XML take effect
            // without a restart.
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref parameters);
            // Replaced only after cleaning, so CleanJobs on this cycle still uses the hour limits
            // loaded on the previous cycle.
            this.Parameters = parameters;            

            // Reload asset mapping information as the data may have changed.
            LoadMonitoringLocations();

            // Label data is reloaded on every cycle together with the other settings.
            LoadLabelData();

            // Dispatch data is reloaded and host assignment is recomputed under the same lock, so
            // GetSuitableJob never sees a half-loaded scheme.
            lock (this.DispatchScheme)
            {
                // Missing key means synchronous dispatch is off; when present the value is cast
                // straight to bool.
                bool synchDispatchEnabled = this.Parameters.ContainsKey(PARAM_SYNC_DISPATCH) ? (bool)this.Parameters[PARAM_SYNC_DISPATCH] : false;
                this.DispatchScheme.LoadDispatchData(GetJobManagementFile(), this.Options, synchDispatchEnabled);
                // Has to run after the dispatch data is reloaded, because the machine that expects
                // a pending job depends on the current groups.
                AssignProcessingHostForPendingJobs();
            }

            // Grab the changelists submitted from our last known changelist.
            IEnumerable<Changelist> changelists = GetSubmittedChangelists();
            // MaximumChangelist is only raised when at least one changelist came back, so an empty
            // poll leaves it unchanged.
            if (changelists.Count() > 0)
            {
                // Example: changelists 1201, 1205 and 1203 give MaximumChangelist 1205.
                this.MaximumChangelist = changelists.Max(changelist => changelist.Number);
            }

            // Construct jobs.
            int jobsCreated = 0;
            // The jobs collection stays locked for the whole creation pass, so clients asking for
            // work wait until all new jobs for these changelists are enqueued.
            lock (this.m_Jobs)
            {
                foreach (Changelist changelist in changelists)
                {
                    this.Log.MessageCtx(LOG_CTX,
                        "Considering changelist #{0} submitted by '{1}' at {2}, which contains {3} files",
                        changelist.Number, changelist.Username, changelist.Time.ToString(), changelist.Files.Count());
                    // A changelist with no files produces no jobs and is only logged.
                    if (changelist.Files.Count() == 0)
                    {
                        this.Log.WarningCtx(LOG_CTX,
                            "Empty changelist {0}: {1}.  Ignoring.",
                            changelist.Number, changelist.Description);
                        // Skipping here still leaves MaximumChangelist covering this changelist,
                        // since it was computed before the loop.
                        continue;
                    }

                    // Gather the changed files that teh server can care about for this job.
                    List<String> perforceFilenames = new List<string>();
                    // Keeps files whose depot path begins with a monitored path, ignoring case; a
                    // file under two monitored paths is added once for each.
                    foreach (String monitoredPath in this.MonitoredPaths)
                    {
                        // Example: monitored path "//depot/code" keeps "//Depot/Code/main.cpp",
                        // because both sides are lower-cased before StartsWith.
                        perforceFilenames.AddRange(changelist.Files.Where(f => f.ToLower().StartsWith(monitoredPath.ToLower())));
                    }

                    // Construct FileMapping objects and create appropriate Jobs.
                    IEnumerable<FileMapping> mappings = FileMapping.Create(this.P4, perforceFilenames.ToArray());
                    // The factory gets the mappings of the filtered files only, together with the
                    // dispatch scheme, the monitored paths and the branch.
                    IEnumerable<IJob> jobs = Common.JobFactories.CodeBuilder2JobFactory.CreateJobsForChangelist(
                        changelist, mappings, this.DispatchScheme, this.MonitoredPaths, this.Options.Branch);

                    foreach (IJob job in jobs)
                    {
                        // EnqueueJob is called while m_Jobs is held; Monitor locks are re-entrant,
                        // so any locking inside it on the same object does not block.
                        EnqueueJob(job);
                        ++jobsCreated;
                    }
                }

                // Jobs are saved only when at least one was created, so a quiet cycle does not
                // write the job store.
                if (jobsCreated > 0)
                {
                    this.Log.MessageCtx(LOG_CTX, " ");
                    this.Log.MessageCtx(LOG_CTX, "**********************");
                    this.Log.MessageCtx(LOG_CTX, "* {0,5} Jobs Created *", jobsCreated);
                    this.Log.MessageCtx(LOG_CTX, "**********************");
                    this.Log.MessageCtx(LOG_CTX, " ");
                    Save();
                }
            }
        }

        /// <summary>
        /// Determines whether a post-job notification is necessary for this job and client.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public override bool PostJobNotificationRequired(IJob job)
        {
            // Throws InvalidCastException if given a job that is not a CodeBuilder2Job.
            CodeBuilder2Job codebuilder2Job = (CodeBuilder2Job)job;           
            return codebuilder2Job.RequiresPostJobNotification;
        }

        /// <summary>
        /// Returns the filename to save out notification data.
        /// </summary>
        /// <returns></returns>
        public override String GetNotificationDataFile()
        {
            // Reads the notifications file path from the parameters and expands configuration
            // variables in it; a missing key throws.
            return this.Config.Environment.Subst((String)this.Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]);
        }

        /// <summary>
        /// Returns the filename to save out label data.
        /// </summary>
        /// <returns></returns>
        public override String GetLabelDataFile()
        {
            // Same expansion as the notification file, using the label file parameter.
            return this.Config.Environment.Subst((String)this.Parameters[PARAM_LABEL_FILE]);
        }
      
        /// <summary>
        /// Returns the first pending CodeBuilder2 job that matches a solution item in one of this
        /// machine's dispatch groups, or null; when that job can be merged with others, the merged
        /// job is returned instead.
        /// </summary>
        public override IJob GetSuitableJob(String machinename)
        {
            // Machine names are compared lower-cased here and below, so dispatch group MachineName
            // values must be stored in lower case to match.
            this.Log.MessageCtx(LOG_CTX, "Client '{0}' is requesting a suitable job.", machinename.ToLower());
            // The base class check can refuse the request before any dispatch lookup.
            if (!CanGetSuitableJob(machinename))
            {
                return null;
            }

            // Lock order DispatchScheme then m_Jobs matches Update, which keeps the two paths from
            // deadlocking against each other.
            lock (this.DispatchScheme)
            {
                // Get all of the dispatch groups that are suitable to dispatch to.
                var suitableDispatchGroups = this.DispatchScheme.Groups.Where(jg => jg.MachineName == machinename.ToLower()).ToArray();
                // This task has no fallback: a machine with no registered group never receives a
                // job.
                if (suitableDispatchGroups.Length > 0)
                {                    
                    this.Log.MessageCtx(LOG_CTX, "Client '{0}' has suitable dispatch groups registered.", machinename.ToLower());
                    lock (this.m_Jobs)
                    {
                        // Pending jobs are checked in the order PendingJobs yields them, so the
                        // first one matching any of the machine's solution items wins.
                        IEnumerable<CodeBuilder2Job> candidateJobs = this.PendingJobs.Where(j => j is CodeBuilder2Job).Cast<CodeBuilder2Job>();
                        // Each candidate is tested against every solution item of every suitable
                        // group before moving to the next candidate.
                        foreach (CodeBuilder2Job candidateJob in candidateJobs)
                        {
                            foreach (DispatchGroup discoveredDispatchGroup in suitableDispatchGroups)
                            {
                                // Non-solution items in a group are ignored for matching.
                                foreach (SolutionItem si in discoveredDispatchGroup.Items.Where(i => i is SolutionItem).Cast<SolutionItem>())
                                {
                                    // A match requires equal build config, platform, solution,
                                    // tool, rebuild flag, target and publish directories, as in
                                    // JobMatchesSolutionItem.
                                    if (JobMatchesSolutionItem(candidateJob, si))
                                    {
                                        this.Log.MessageCtx(LOG_CTX, "Found job '{0}' for client '{1}'.", candidateJob.ID.ToString(), machinename.ToLower());

                                        // A negative SkipConsume opts the job out of merging, so
                                        // such a job is handed out directly.
                                        if (candidateJob.SkipConsume >= 0)
                                        {
                                            // ConsumeJobs with this job as the only starting
                                            // point; a positive result means it and its partners
                                            // were bound into a newly enqueued job.
                                            int numJobsConsumedIntoJob = ConsumeJobs(candidateJob);
                                            if (numJobsConsumedIntoJob > 0)
                                            {
                                                // Single throws unless exactly one pending job has
                                                // the ID recorded in the candidate's
                                                // ConsumedByJobID.
                                                IJob consumingJob = this.PendingJobs.Single(j => j.ID == candidateJob.ConsumedByJobID);
                                                this.Log.MessageCtx(LOG_CTX, "Instead of giving out job {0} we have combined {1} jobs and will give {2} to {3}",
                                                    candidateJob.ID, numJobsConsumedIntoJob, consumingJob.ID, machinename.ToLower());
                                                return consumingJob;
                                            }
                                        }

                                        // Reached when merging was skipped or found nothing to
                                        // bind, so the original candidate is given out.
                                        return candidateJob;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Logged as an error because a machine with no dispatch group never receives
                    // work from this task.
                    this.Log.ErrorCtx(LOG_CTX, "Client '{0}' doesn't have any dispatch groups registered, codebuilder does not support a 'fallback' - setup the dispatch groups.", machinename.ToLower());                   
                }
            }

            // Also returned when the machine has groups but no pending job matches any of their
            // solution items.
            return null;
        }

        /// <summary>
        /// Path of the dispatch scheme file from the parameters, with configuration variables
        /// expanded.
        /// </summary>
        public String GetJobManagementFile()
        {
            return this.Config.Environment.Subst((String)this.Parameters[PARAM_DISPATCH_SCHEME_FILE]);
        }

        /// <summary>
        /// Propagates the completed job's timing to every job bound to it before running the base
        /// completion handling and labelling.
        /// </summary>
        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            // The completed job may be bound to other consuming jobs.
            // Need to update the completed job state appropriately across all consuming jobs.
            foreach (IJob consumingJob in this.Jobs.Where(j => j.ConsumedByJobID == job.ID)) {
                // Copying these values makes CleanJobs age consumed jobs by the same ProcessedAt
                // plus ProcessingTime as the job that did the work.
                consumingJob.CompletedAt = job.CompletedAt;
                consumingJob.ProcessedAt = job.ProcessedAt;
                consumingJob.ProcessingTime = job.ProcessingTime;
            }

            // The base handling runs after the consumed jobs are updated; labels are then set for
            // the completed job.
            base.JobCompleted(job, jobResults);            
            this.SetLabels(job);
        }

        #endregion // IMontoringTask Interface Methods

        #region Private Methods

        /// <summary>
        /// Recomputes, for each pending CodeBuilder2 job, which dispatch machine is expected to
        /// process it, using the first group that has a matching solution item.
        /// </summary>
        private void AssignProcessingHostForPendingJobs()
        {
            // Only take into consideration pending jobs because
            // we need to allow AssetProcessor to work on its own dispatch scheme in which case
            // this task can't just assign processing hosts any way it likes for anything other than pending jobs.
            foreach (CodeBuilder2Job pendingJob in this.PendingJobs.Where(j => j is CodeBuilder2Job))
            {
                // Cleared first so a job whose matching group was removed from the scheme no
                // longer points at the old machine.
                pendingJob.ProcessingHost = String.Empty;

                // Groups are visited in scheme order; once a host is set, the outer loop stops, so
                // earlier groups take precedence.
                foreach (DispatchGroup dg in this.DispatchScheme.Groups)
                {
                    foreach (SolutionItem si in dg.Items.Where(i => i is SolutionItem))
                    {
                        // Only the first matching solution item in a group is needed, because the
                        // host is the group's machine.
                        if (JobMatchesSolutionItem(pendingJob, si))
                        {
                            if (pendingJob.ProcessingHost == dg.MachineName)
                                break;

                            this.Log.MessageCtx(LOG_CTX, "Pending Job {0} now expects to process on processing host {1}", pendingJob.ID, dg.MachineName);
                            pendingJob.ProcessingHost = dg.MachineName;
                            break;
                        }
                    }

                    // Stops checking further groups once this job has a host.
                    if (!String.IsNullOrEmpty(pendingJob.ProcessingHost))
                        break;
                }

                // A job left without a host still stays pending; GetSuitableJob will not hand it
                // to any machine until the scheme gains a matching item.
                if (String.IsNullOrEmpty(pendingJob.ProcessingHost))
                {
                    this.Log.WarningCtx(LOG_CTX, "No dispatch machine found for pending job {0}", pendingJob.ID);
                }
            }
        }

        // Consume jobs will look through and bind jobs into new jobs for processing.
        private int ConsumeJobs(IJob jobToConsume = null)
        {
            // jobsConsumed will count the number of jobs that ended up being consumed.
            int jobsConsumed = 0;
            // Counts new consuming jobs for the summary log; jobsConsumed counts the jobs folded
            // into them.
            int newJobsCreated = 0;

            // Re-entrant when called from GetSuitableJob, which already holds m_Jobs.
            lock (this.m_Jobs)
            {
                // Candidates are pending, merge-enabled and not yet consumed, oldest first; the
                // query is deferred, so it is re-evaluated each time it is enumerated.
                IEnumerable<CodeBuilder2Job> jobCandidates = (from j in this.Jobs.OfType<CodeBuilder2Job>()
                                                              where j.State == JobState.Pending
                                                              where j.SkipConsume >= 0
                                                              where j.ConsumedByJobID == Guid.Empty
                                                              orderby j.CreatedAt ascending
                                                              select j);

                // Without a specific job, every candidate is tried as a starting point in creation
                // order.
                IEnumerable<CodeBuilder2Job> startingPointJobs = jobCandidates;
                // With a specific job, only that job starts a binding, but any other candidate can
                // still be bound to it.
                if (jobToConsume != null)
                {
                    // Only CodeBuilder2 jobs can be merged, so anything else returns 0 without
                    // changes.
                    if (!(jobToConsume is CodeBuilder2Job))
                    {
                        this.Log.ErrorCtx(LOG_CTX,
                            "Cannot consume jobs of this type {0} : {1}", jobToConsume.ID, jobToConsume.GetType());
                        return 0;
                    }

                    // Rejects a job that is not pending, has SkipConsume below zero or is already
                    // consumed.
                    if (!startingPointJobs.Contains(jobToConsume))
                    {
                        this.Log.ErrorCtx(LOG_CTX,
                            "Job {0} was asked to be consumed but this is not a candidate job", jobToConsume.ID);
                        return 0;
                    }

                    // Narrows the starting points to the requested job alone.
                    startingPointJobs = new List<CodeBuilder2Job>() { (CodeBuilder2Job)jobToConsume };
                }

                // Tracks jobs bound during this call so they are neither used as a new starting
                // point nor bound a second time.
                ISet<CodeBuilder2Job> allJobsConsumed = new HashSet<CodeBuilder2Job>();
                int totalJobBindingsChecked = 0;
                // For each starting job, collect every remaining candidate that can bind with it,
                // then bind the group when it is large enough.
                foreach (CodeBuilder2Job bindingJob1 in startingPointJobs)
                {
                    // Don't attempt to bind from an already consumed job...
                    if (allJobsConsumed.Contains(bindingJob1))
                        continue;

                    // Only check jobs against the others that we haven't checked against already. [1]
                    IEnumerable<CodeBuilder2Job> remainingCandidates = jobCandidates.Where(j => (j != bindingJob1 && !allJobsConsumed.Contains(j)));
                    // Find all the jobs we can consume with this job...
                    ISet<CodeBuilder2Job> newPossibleJobs = new HashSet<CodeBuilder2Job>();
                    // remainingCandidates re-runs the deferred query, so newly enqueued consuming
                    // jobs can appear here too if they meet its filters.
                    foreach (CodeBuilder2Job otherJob in remainingCandidates)
                    {
                        ++totalJobBindingsChecked;

                        // Both jobs are added to a set, so the starting job counts once however
                        // many partners it has.
                        if (CanBind(bindingJob1, otherJob))
                        {
                            newPossibleJobs.Add(bindingJob1);
                            newPossibleJobs.Add(otherJob);
                            this.Log.DebugCtx(LOG_CTX, "Job pair can bind ({0} {1}) : {2}|{3}{4}",
                                bindingJob1.ID, otherJob.ID, bindingJob1.SolutionFilename, bindingJob1.Platform, bindingJob1.BuildConfig);
                        }
                    }

                    // Count how many jobs have agreed to consume up to and bind and create. If more jobs want to consume into this new job than allowed we will restrict...
                    if (newPossibleJobs.Any())
                    {
                        // CanBind requires equal SkipConsume values, so every job in the set
                        // shares this threshold.
                        int requestedSkipConsumeCount = newPossibleJobs.First().SkipConsume;
                        // The set includes the starting job; example: SkipConsume 3 with two
                        // compatible partners gives a set of 3, and 3 >= 3 lets the binding go
                        // ahead, while one partner (set of 2) does not.
                        if (newPossibleJobs.Count() >= requestedSkipConsumeCount)
                        {
                            this.Log.MessageCtx(LOG_CTX, " ");
                            this.Log.MessageCtx(LOG_CTX, "==================================");
                            this.Log.MessageCtx(LOG_CTX, "=== Consuming up to {0,5} jobs ===", newPossibleJobs.Count());
                            this.Log.MessageCtx(LOG_CTX, "==================================");

                            IEnumerable<CodeBuilder2Job> jobsToConsume;
                            // Bind may take only some of the offered jobs; jobsToConsume reports
                            // which ones were actually taken.
                            CodeBuilder2Job newJob = Bind(newPossibleJobs, out jobsToConsume);
                            if (newJob != null)
                            {
                                // A partial bind is only warned about; the jobs left out stay
                                // candidates for later starting points.
                                if (newPossibleJobs.Count() != jobsToConsume.Count())
                                {
                                    this.Log.WarningCtx(LOG_CTX, "Only {0} jobs were consumed out of {1} jobs.", jobsToConsume.Count(), newPossibleJobs.Count());
                                }

                                // Marks them so later starting points skip them in this same call.
                                allJobsConsumed.UnionWith(jobsToConsume);
                                foreach (CodeBuilder2Job consumedCodeBuilder2Job in jobsToConsume)
                                {                         
                                    this.Log.MessageCtx(LOG_CTX, "=== {0} is now skipped consumed", consumedCodeBuilder2Job.ID);
                                    // Each taken job is tied to the new job; GetSuitableJob then
                                    // finds the new job through the consumed job's
                                    // ConsumedByJobID.
                                    consumedCodeBuilder2Job.SetConsumed(newJob);
                                    ++jobsConsumed;
                                }
                                this.Log.MessageCtx(LOG_CTX, "=== {0} jobs consumed by job {1}", jobsToConsume.Count(), newJob.ID);
                                this.Log.MessageCtx(LOG_CTX, "==================================");
                                this.Log.MessageCtx(LOG_CTX, " ");

                                // One increment per new consuming job, regardless of how many jobs
                                // it absorbed.
                                ++newJobsCreated;
                            }
                            else
                            {
                                this.Log.ErrorCtx(LOG_CTX, "No consuming jobs created.");
                            }
                        }
                    }
                }

                // Logs how many pairs were compared, which grows roughly with the square of the
                // candidate count when no job is specified.
                this.Log.MessageCtx(LOG_CTX, "{0} job bindings checked during Codebuilder2 ConsumeJobs", totalJobBindingsChecked);
            }

            // The job store is saved only when something was actually consumed.
            if (jobsConsumed > 0)
            {
                this.Log.MessageCtx(LOG_CTX, " ");
                this.Log.MessageCtx(LOG_CTX, "=== {0} Total jobs consumed into {1} new jobs ===", jobsConsumed, newJobsCreated);
                this.Log.MessageCtx(LOG_CTX, " ");
                // Save runs after the lock on m_Jobs is released.
                Save();
            }

            // The count of consumed jobs, not of new jobs; GetSuitableJob only checks it against
            // zero.
            return jobsConsumed;
        }

        /// <summary>
        /// The factory builds one new job from the offered jobs and reports which ones it took; a
        /// non-null result is enqueued at once.
        /// </summary>
        private CodeBuilder2Job Bind(IEnumerable<CodeBuilder2Job> jobsToConsume, out IEnumerable<CodeBuilder2Job> jobsConsumed)
        {
            // A null result means no consuming job was built; ConsumeJobs logs this as an error.
            CodeBuilder2Job newJob = CodeBuilder2JobFactory.CreateConsumingJob(this.Options, jobsToConsume, out jobsConsumed);
            if (newJob != null)
            {
                // Enqueued so it becomes a pending job that GetSuitableJob can find and hand out.
                EnqueueJob(newJob);
            }
            return newJob;
        }

        /// <summary>
        /// Returns true when the first job can be associated with the second job and therefore doesn't need to do as much of the work.
        /// </summary>
        /// <param name="job1"></param>
        /// <param name="job2"></param>
        /// <returns></returns>
        public override bool Associated(IJob job1, IJob job2)
        {
            // This is CodeBuilder2 specific! So we need both jobs to be a CodeBuilder2 job...
            if (!(job1 is CodeBuilder2Job))
                return false;
            // Any non-CodeBuilder2 job is reported as not associated.
            if (!(job2 is CodeBuilder2Job))
                return false;

            // The casts cannot fail here because both types were checked above.
            CodeBuilder2Job codebuilder2Job1 = (CodeBuilder2Job)job1;
            CodeBuilder2Job codebuilder2Job2 = (CodeBuilder2Job)job2;
            // Role, solution, build config, platform, tool and rebuild flag are compared with
            // exact, case-sensitive equality.
            if (codebuilder2Job1.Role != codebuilder2Job2.Role)
                return false;
            if (codebuilder2Job1.SolutionFilename != codebuilder2Job2.SolutionFilename)
                return false;
            if (codebuilder2Job1.BuildConfig != codebuilder2Job2.BuildConfig)
                return false;
            if (codebuilder2Job1.Platform != codebuilder2Job2.Platform)
                return false;
            if (codebuilder2Job1.Tool != codebuilder2Job2.Tool)
                return false;
            if (codebuilder2Job1.Rebuild != codebuilder2Job2.Rebuild)
                return false;
            if (codebuilder2Job1.TargetDir != codebuilder2Job2.TargetDir)
                return false;
            if (codebuilder2Job1.PublishDir != codebuilder2Job2.PublishDir)
                return false;
            if (codebuilder2Job1.RequiresPostJobNotification != codebuilder2Job2.RequiresPostJobNotification)
                return false;

            // A null command list and an empty one count as the same; example: null against an
            // empty list matches, null against one command does not.
            if (job1.PrebuildCommands == null)
            {
                if (job2.PrebuildCommands != null && job2.PrebuildCommands.Any())
                {
                    return false;
                }
            }
            else if (job2.PrebuildCommands == null)
            {
                if (job1.PrebuildCommands.Any())
                    return false;
            }
            else if (!job1.PrebuildCommands.SequenceEqual(job2.PrebuildCommands))
            {
                return false;
            }

            // Same null-or-empty rule as prebuild commands; SequenceEqual means the same commands
            // in the same order.
            if (job1.PostbuildCommands == null)
            {
                if (job2.PostbuildCommands != null && job2.PostbuildCommands.Any())
                {
                    return false;
                }
            }
            else if (job2.PostbuildCommands == null)
            {
                if (job1.PostbuildCommands.Any())
                    return false;
            }
            else if (!job1.PostbuildCommands.SequenceEqual(job2.PostbuildCommands))
            {
                return false;
            }

            // Reached only when every build setting and both command lists agree.
            return true;
        }

        /// <summary>
        /// Decides whether two jobs may be merged: same project and branch ignoring case, the same
        /// non-negative SkipConsume, both started by a changelist trigger, and associated.
        /// </summary>
        private bool CanBind(CodeBuilder2Job job1, CodeBuilder2Job job2)
        {
            // Equals is called on job1's names, so a null ProjectName or BranchName on job1 would
            // throw rather than return false.
            if (!job1.ProjectName.Equals(job2.ProjectName, StringComparison.CurrentCultureIgnoreCase))
                return false;
            if (!job1.BranchName.Equals(job2.BranchName, StringComparison.CurrentCultureIgnoreCase))
                return false;

            // SkipConsume defines the job bind count for jobs for this minimum state of jobs.
            // Skip consumption needs to give a consensus on the required count and the same value (not value sign)
            if (job1.SkipConsume < 0)
                return false;
            // Negative SkipConsume on either job disables merging for the pair.
            if (job2.SkipConsume < 0)
                return false;
            // Example: SkipConsume 2 and 3 never bind, even though both are non-negative.
            if (job1.SkipConsume != job2.SkipConsume)
                return false;

            // CL jobs were requested by a p4 submit
            // Non-CL jobs were requested manually, so we don't consume these as they will have specified specific options
            if (!(job1.Trigger is IChangelistTrigger))
                return false;
            // Checked before Associated, so manually triggered jobs are rejected cheaply.
            if (!(job2.Trigger is IChangelistTrigger))
                return false;

            // The full build settings and command list comparison is the last and most expensive
            // check.
            if (!Associated(job1, job2))
                return false;

            return true;
        }

        /// <summary>
        /// Removes finished jobs past their retention time, stale pending jobs and orphaned
        /// consumed jobs, then drops job results whose job no longer exists.
        /// </summary>
        private void CleanJobs()
        {
            // Both hour limits are cast straight to int; a missing key or a value of another type
            // throws.
            int hours = (int)this.Parameters[PARAM_HOURS_JOB];
            int hoursToKeepPendingJobs = (int)this.Parameters[PARAM_HOURS_TO_KEEP_PENDING_JOBS];
            // Example: with 48 hours, a job that ended 50 hours ago is earlier than prunetime and
            // is removed.
            DateTime prunetime = (DateTime.UtcNow - TimeSpan.FromHours(hours));
            DateTime pendingTimeLimit = (DateTime.UtcNow - TimeSpan.FromHours(hoursToKeepPendingJobs));
            // Everything below runs under the jobs lock, and the job results lock is taken inside
            // it.
            lock (this.m_Jobs)
            {
                foreach (IJob job in this.Jobs)
                {
                    // A pending job has not been processed yet: the pending limit below applies to it.
                    DateTime end = (job.ProcessedAt + job.ProcessingTime);
                    // End time is ProcessedAt plus ProcessingTime; consumed jobs get these copied
                    // from their consuming job in JobCompleted.
                    if (JobState.Pending != job.State && end.IsEarlierThan(prunetime))
                        CleanJob(job);
                }

                // We somehow have jobs that can end up in pending state forever which can screw up the consumed jobs and cause jobs to hang around the system forever.
                // We'll clean them if they are more than hoursToKeepPendingJobs hours old.
                foreach (IJob job in this.Jobs)
                {
                    // Age here is measured from CreatedAt, since a pending job has no processing
                    // time.
                    if (job.State == JobState.Pending
                        && job.CreatedAt.IsEarlierThan(pendingTimeLimit))
                    {
                        this.Log.WarningCtx(LOG_CTX, "A Job {0} was found to be in state pending for more than {1} hours. It has been cleaned.", job.ID, hoursToKeepPendingJobs);
                        CleanJob(job);
                    }
                }

                // After that sweep, look at consumed jobs that do not have valid producers and clean them up.
                foreach (IJob job in this.Jobs.Where(j => j.State == JobState.Consumed))
                {
                    // A consumed job whose consuming job is gone would never complete, so it is
                    // removed too.
                    if (!this.Jobs.Any(j => j.ID == job.ConsumedByJobID))
                        CleanJob(job);
                }

                // Remove any jobResults for those that no longer exist; this can happen when CleanJobs
                // is called but the job couldn't be removed due to memory contention.
                SortedSet<Guid> jobIDs = new SortedSet<Guid>(this.Jobs.Select(job => job.ID));
                // Job IDs are collected first, so result lookups are done against a sorted set
                // instead of the job list.
                lock (this.m_JobResults)
                {
                    // Materialised with ToArray before removal so the results collection is not
                    // changed while it is being enumerated.
                    IJobResult[] jobResultsForMissingJobs = this.m_JobResults.
                            Where(jobResult => !jobIDs.Contains(jobResult.JobId)).
                            ToArray();
                    foreach (IJobResult jobResult in jobResultsForMissingJobs)
                    {
                        // Only the results are dropped here; the job files were already handled by
                        // CleanJob when the job was removed.
                        this.m_JobResults.Remove(jobResult);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry whose job has this ID, if one exists, then deletes the job's
        /// transferred files.
        /// </summary>
        private void CleanJob(IJob job)
        {
            lock (this.m_Jobs)
            {
                // m_Jobs entries are looked up by the ID of the job in their Value, not by
                // reference.
                var existingJobs = this.m_Jobs.Where(j => j.Value.ID.Equals(job.ID));
                if (existingJobs.Count() > 0)
                    m_Jobs.Remove(existingJobs.First());
            }

            // File cleanup runs outside the lock and even if no entry was found in m_Jobs.
            FileTransferService.CleanJobFiles(this.Config, job, this.Log);
        }

        /// <summary>
        /// Example: a ToolsConfig of "X:/tools/config" gives
        /// "X:/tools/config/automation/tasks/CodeBuilder2Task.xml"; GetType().Name means a subclass
        /// would read a file named after itself.
        /// </summary>
        private String GetSettingsFilename()
        {
            return Path.Combine(this.Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", GetType().Name));
        }

        /// <summary>
        /// Rebuilds MonitoredPaths from the monitoring XML: reads each location path, expands it
        /// for the configured branch and the process environment, maps it through Perforce and
        /// keeps the mapped depot paths.
        /// </summary>
        private void LoadMonitoringLocations()
        {
            (this.MonitoredPaths as List<String>).Clear();

            // The monitoring file path comes from the parameters, with configuration variables
            // expanded.
            String monitoringFilename = this.Config.Environment.Subst((String)this.Parameters[PARAM_MONITOR_PATH_FILE]);
            // The list was cleared just above, so the count test is always true here and a missing
            // file always ends the load with no monitored paths.
            if (!File.Exists(monitoringFilename) && this.MonitoredPaths.Count() == 0)
            {
                Log.ErrorCtx(LOG_CTX, "Monitoring file does not exist ({0}).  Asset builder task will not be monitoring any locations.", monitoringFilename);
                return;
            }

            // The write time is compared with the value stored from the last call to decide
            // whether to log the paths again.
            DateTime lastModified = File.GetLastWriteTime(monitoringFilename);
            // True on the first load and whenever the file's write time has changed.
            bool reportModifications = MonitoringFileLastModified != lastModified;
            // The banner is skipped on the first load because the stored time is still MinValue.
            if (reportModifications && MonitoringFileLastModified != DateTime.MinValue)
            {
                Log.MessageCtx(LOG_CTX, " ");
                Log.MessageCtx(LOG_CTX, "*** Monitoring paths may have been modified : {0} ***", monitoringFilename);
                Log.MessageCtx(LOG_CTX, " ");
            }

            MonitoringFileLastModified = lastModified;
            // Read on every call, whether or not the write time changed.
            XDocument xmlDoc = XDocument.Load(monitoringFilename);

            // Construct path monitoring information that this monitoring task needs. The format of the monitoring paths is generic
            // and is used across the AP3 automated monitoring infrastructure (CodeBuilder2).
            ICollection<String> monitoringLocations = new List<String>();
            // Every "location" element at any depth contributes its "path" attribute; an element
            // without that attribute throws.
            foreach (XElement node in xmlDoc.Descendants("location"))
            {
                // Paths are kept as written, with their variables still unexpanded at this point.
                String monitoredPath = (String)node.Attribute("path").Value;
                if (reportModifications)
                {
                    Log.MessageCtx(LOG_CTX, "Monitoring Path: {0}", monitoredPath);
                }
                monitoringLocations.Add(monitoredPath);
            }

            // Generate a list of Perforce depot paths (i.e. our mapped monitoring path locations) that we
            // will then use for our Perforce label query.
            ISet<String> monitoredDepotPaths = new HashSet<String>();
            // Duplicates that expand to the same path collapse in the set.
            foreach (String monitoredPath in monitoringLocations)
            {
                // The branch is looked up once per location, so with no locations a missing branch
                // is never reported.
                String variable_branch_name = this.Options.Branch.Name;
                // An unknown branch aborts the load with an exception, which propagates to the
                // constructor or to Update.
                if (!this.Options.CoreProject.Branches.ContainsKey(variable_branch_name))
                {
                    // MonitoredPaths stays empty when this is thrown, because it was cleared at
                    // the start.
                    throw new ArgumentException(String.Format("Core project does not have branch '{0}' defined.", variable_branch_name));
                }

                // First expand the string using the core (project) config data.
                String localised_path = this.Options.CoreProject.Branches[variable_branch_name].Environment.Subst(monitoredPath);
                
                // ..then allow any other configuration variables to be expanded at run-time.
                localised_path = Environment.ExpandEnvironmentVariables(localised_path);
                // Each expanded path is logged only when the file changed or on the first load.
                if (reportModifications)
                    Log.MessageCtx(LOG_CTX, "Core project evaluated monitoring path: {0}", localised_path);
                monitoredDepotPaths.Add(localised_path);
            }
            // Perforce is queried only when at least one location was read.
            if (monitoredDepotPaths.Any())
            {
                // Unmapped paths are dropped; example: a mapping with depot filename
                // "//depot/code/..." becomes monitored path "//depot/code", which Update then uses
                // as a prefix.
                FileMapping[] mappings = FileMapping.Create(this.P4, monitoredDepotPaths.ToArray());

                (this.MonitoredPaths as List<String>).AddRange(mappings
                            .Where(fm => fm.Mapped)
                            .Select(fm => fm.DepotFilename.Replace("/...", String.Empty)));

                // The full list is logged only on the first load or after the file changed.
                if (reportModifications)
                {
                    Log.MessageCtx(LOG_CTX, " ");
                    Log.MessageCtx(LOG_CTX, "{0} MONITORING PATHS", this.MonitoredPaths.Count());
                    foreach (String monitoredPath in this.MonitoredPaths)
                        Log.MessageCtx(LOG_CTX, "\tMonitoring depot path: {0}", monitoredPath);
                    Log.MessageCtx(LOG_CTX, " ");
                }
            }
            else
            {
                // Reached when the file exists but has no "location" elements.
                Log.ErrorCtx(LOG_CTX, "There are no monitoring locations, please examine your monitoring file {0}", monitoringFilename);
            }

        }



        /// <summary>
        /// A job matches a solution item when build config, platform, solution and tool agree
        /// ignoring case, the rebuild flag is equal, and target and publish directories agree
        /// case-sensitively.
        /// </summary>
        public static bool JobMatchesSolutionItem(CodeBuilder2Job cbj, SolutionItem si)
        {
            // Example: build config "Release" matches "release", but target directory "Out" does
            // not match "out", since the last two comparisons are case-sensitive.
            if (String.Compare(si.BuildConfig, cbj.BuildConfig, true) != 0 ||
                String.Compare(si.Platform, cbj.Platform, true) != 0 ||
                String.Compare(si.SolutionFilename, cbj.SolutionFilename, true) != 0 ||
                String.Compare(si.Tool, cbj.Tool, true) != 0 ||
                si.Rebuild != cbj.Rebuild ||
                String.Compare(si.TargetDir, cbj.TargetDir) != 0 ||
                String.Compare(si.PublishDir, cbj.PublishDir) != 0)
            {
                return false;
            }
            return true;
        }

        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
