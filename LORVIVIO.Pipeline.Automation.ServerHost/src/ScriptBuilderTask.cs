/*
 * Watches submitted changelists for files under monitored depot paths and turns each qualifying
 * changelist into script-build jobs. It then hands those jobs to build machines according to a
 * dispatch scheme. Each Update cleans expired jobs, then reloads the settings, monitoring paths,
 * label data and dispatch data, and re-derives the processing host of every pending job. After
 * that it creates one job per monitoring script-project item in each dispatch group for every new
 * changelist. When a client asks for work, GetSuitableJob walks the pending jobs against that
 * machine's dispatch groups and may first fold compatible pending jobs into one consumer job
 * through ConsumeJobs, CanBind and Bind. Where the DispatchScheme and m_Jobs locks are held
 * together, DispatchScheme is taken first; job completion copies timing onto consumed jobs before
 * the base completion and labelling run.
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
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.ServerHost.Services;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    /// <summary>
    /// ScriptBuilderTask
    /// </summary>
    internal class ScriptBuilderTask : MonitoringTaskBase, IJobManagedTask
    {
        #region Constants
        /// <summary>
        /// Name of this task.
        /// </summary>
        private static readonly String NAME = "Script Builder";

        /// <summary>
        /// Description of this task.
        /// </summary>
        private static readonly String DESC = "Script Builder monitoring task.";

        /// <summary>
        /// Context string passed with the log calls in this class, so every message it writes
        /// carries the same tag.
        /// </summary>
        private static readonly String LOG_CTX = "Automation:ScriptBuilderTask";
        #endregion // Constants

        #region Task Parameters
        /// <summary>
        /// Keys into the Parameters dictionary loaded from the settings XML; the file-valued
        /// entries are passed through Config.Environment.Subst before they are used, and a missing
        /// key makes the dictionary indexer throw.
        /// </summary>
        private static readonly String PARAM_MONITOR_PATH_FILE = "Path Monitoring File";
        private static readonly String PARAM_EMAIL_NOTIFICATIONS_FILE = "Notifications File";
        private static readonly String PARAM_DISPATCH_SCHEME_FILE = "Dispatch Scheme File";
        /// <summary>
        /// Read by CleanJobs with a direct (Int32) cast, so the settings file must supply an
        /// integer here or the unboxing throws InvalidCastException.
        /// </summary>
        private static readonly String PARAM_HOURS_JOB = "Hours to Keep Completed Jobs";
        /// <summary>
        /// Also unboxed as Int32 in CleanJobs; it bounds how long a job may sit in the Pending
        /// state, measured from CreatedAt.
        /// </summary>
        private static readonly String PARAM_HOURS_TO_KEEP_PENDING_JOBS = "Hours to Keep Pending Jobs";
        /// <summary>
        /// Resolved by GetLabelDataFile, which the label handling uses to find where label data is
        /// written.
        /// </summary>
        private static readonly String PARAM_LABEL_FILE = "Label File";
        #endregion // Task Parameters

        #region Properties
        /// <summary>
        /// Dispatch scheme
        /// </summary>
        public DispatchScheme DispatchScheme { get; set; }

        /// <summary>
        /// Last modification of the data file
        /// </summary>
        private DateTime MonitoringFileLastModified
        {
            // The constructor sets this to DateTime.MinValue; LoadMonitoringLocations compares it
            // with the monitoring file's write time, so path lists are logged only when the file
            // changes, and the "may have been modified" banner is skipped on the first load.
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.  Uses default path(s).
        /// </summary>
        public ScriptBuilderTask(CommandOptions options)
            : this(new String[] { String.Empty }, options)
        {
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public ScriptBuilderTask(IEnumerable<String> locations, CommandOptions options)
            : base(NAME, DESC, CapabilityType.ScriptBuilder, locations, options)
        {
            // Parameters must be filled before LoadMonitoringLocations and GetJobManagementFile
            // run below, because both read their file names from this dictionary.
            String filename = GetSettingsFilename();
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref parameters);
            this.Parameters = parameters;

            // MinValue marks "never loaded", so the first LoadMonitoringLocations call logs every
            // path but does not print the modification banner.
            this.MonitoringFileLastModified = DateTime.MinValue;
            LoadMonitoringLocations();
            // Built last because GetJobManagementFile depends on the Parameters loaded above.
            this.DispatchScheme = new DispatchScheme(this.Config, options, this.Log, GetJobManagementFile());
        }
        #endregion // Constructor(s)
        
        #region Controller Methods

        /// <summary>
        /// Update Method
        /// </summary>
        public override void Update()
        {
            // Runs before the settings reload, so it uses the hour limits from the previous load;
            // an edited limit takes effect on the next Update.
            CleanJobs();

            // The settings XML is re-read on every Update, so parameter edits are picked up
            // without recreating the task.
            String filename = GetSettingsFilename();
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref parameters);
            this.Parameters = parameters;

            // Paths are refreshed before the changelists are filtered below, so a changed
            // monitoring file applies to this update's changelists.
            LoadMonitoringLocations();
            LoadLabelData();

            // Holding the scheme lock means GetSuitableJob, which takes the same lock, never sees
            // groups while they are being reloaded or while hosts are being reassigned.
            lock (this.DispatchScheme)
            {
                // Synchronised dispatch defaults to false when the key is absent; when the key is
                // present its value must be a boxed bool, or the cast throws.
                bool syncDispatch = (Parameters.ContainsKey(TaskBase.PARAM_SYNC_DISPATCH) && (bool)this.Parameters[TaskBase.PARAM_SYNC_DISPATCH]);
                DispatchScheme.LoadDispatchData(GetJobManagementFile(), Options, syncDispatch);
                // Runs after LoadDispatchData, so processing hosts reflect the freshly loaded
                // groups.
                AssignProcessingHostForPendingJobs();
            }
            IEnumerable<Changelist> changelists = GetSubmittedChangelists();
            // Max is only called on a non-empty set because Max over an empty sequence throws; for
            // changelists 101 and 105 the maximum becomes 105.
            if (changelists.Count() > 0)
            {
                //Update the maximum changelist only if the changelist count is greater than 0.
                MaximumChangelist = changelists.Max(changelist => changelist.Number);
            }

            // Totals jobs across all changelists of this update; it decides whether the job store
            // is saved below.
            Int32 jobsCreatedCount = 0;
            // Create Jobs for each of the components for those changelists that are monitored.
            lock (m_Jobs)
            {
                // Filter this change list to list of files we care about.
                foreach (Changelist changelist in changelists)
                {
                    // Changelist.Files is enumerated with Count() here and again below, once for
                    // the log and once for the empty check.
                    Log.MessageCtx(LOG_CTX, "Considering changelist #{0} submitted by '{1}' at {2}, which contains {3} files",
                        changelist.Number, changelist.Username, changelist.Time.ToString(), changelist.Files.Count());

                    if (changelist.Files.Count() == 0)
                    {
                        // This should not happen, but is valid.  Log and ignore.
                        Log.WarningCtx(LOG_CTX, "Empty changelist {0}: {1}.  Ignoring.", 
                            changelist.Number, changelist.Description);
                    }
                    else
                    {
                        // Files are matched by a case-insensitive prefix test per monitored path,
                        // and nothing removes duplicates, so a file under two overlapping paths
                        // such as //depot/a and //depot/a/b is added twice.
                        List<String> monitoredChangelistFiles = new List<string>();
                        foreach (String monitoredPath in MonitoredPaths)
                        {
                            monitoredChangelistFiles.AddRange(changelist.Files.Where(f => f.ToLower().StartsWith(monitoredPath.ToLower())));
                        }
                        // Only the filtered files are mapped, so a changelist with nothing under a
                        // monitored path reaches CreateJobsForChangelist with an empty mapping
                        // set.
                        IEnumerable<FileMapping> changeListFileMappings = FileMapping.Create(P4, monitoredChangelistFiles.ToArray());
                        jobsCreatedCount += CreateJobsForChangelist(changelist, changeListFileMappings);
                    }
                }

                // Save runs at most once per update and only when at least one job was created.
                if (jobsCreatedCount > 0)
                {
                    Log.MessageCtx(LOG_CTX, " ");
                    Log.MessageCtx(LOG_CTX, "**********************");
                    Log.MessageCtx(LOG_CTX, "* {0,5} Jobs Created *", jobsCreatedCount);
                    Log.MessageCtx(LOG_CTX, "**********************");
                    Log.MessageCtx(LOG_CTX, " ");
                    Save();
                }
            } // lock (m_Jobs)
        }

        /// <summary>
        /// Returns true if the server should generate a notification email for this job.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public override bool PostJobNotificationRequired(IJob job)
        {
            // A direct cast, so a job that is not a ScriptBuilderJob throws InvalidCastException
            // instead of returning false.
            ScriptBuilderJob scriptBuilderJob = (ScriptBuilderJob) job;
            return scriptBuilderJob.RequiresPostJobNotification;
        }

        /// <summary>
        /// Retrieves the serialisation file used to read notification data.
        /// </summary>
        /// <returns></returns>
        public override String GetNotificationDataFile()
        {
            // Environment substitution lets the settings file hold variables instead of absolute
            // paths.
            return (Config.Environment.Subst((String) Parameters[PARAM_EMAIL_NOTIFICATIONS_FILE]));
        }

        /// <summary>
        /// Retrieves the next suitable job in the priority queue.
        /// </summary>
        /// <returns></returns>
        public override IJob GetSuitableJob(string machinename)
        {
            // Don't hand anything out here if the task is disabled
            if (!this.CanGetSuitableJob(machinename))
                return null;

            // The machine name is lower-cased before it is compared with
            // DispatchGroup.MachineName, so a group whose stored name contains upper-case letters
            // never matches; a null name throws here.
            this.Log.MessageCtx(LOG_CTX, "Client '{0}' is requesting a suitable job.", machinename.ToLower());

            lock (this.DispatchScheme)
            {
                IEnumerable<DispatchGroup> groups = this.DispatchScheme.Groups;

                // Find the DispatchGroup for this machine.
                DispatchGroup[] relevantGroups = groups.Where(jg => (jg.MachineName == machinename.ToLower())).ToArray();

                if (relevantGroups.Length > 0)
                {
                    this.Log.MessageCtx(LOG_CTX, "Client '{0}' has suitable dispatch groups registered.", machinename.ToLower());

                    // Query the priority queue in order for a job that this machine *can* run.
                    lock (m_Jobs)
                    {
                        // Pending jobs are tried in the order PendingJobs yields them; the first
                        // job that matches any script-project item in any of this machine's groups
                        // is handed out, and later jobs are not considered.
                        foreach (IJob jobToDispatch in base.PendingJobs.Where(j => j is ScriptBuilderJob))
                        {
                            ScriptBuilderJob scriptBuilderJob = (ScriptBuilderJob)jobToDispatch;
                            foreach (DispatchGroup dispatchGroup in relevantGroups)
                            {
                                foreach (IItem dispatchItem in dispatchGroup.Items.Where(i => i is ScriptProjectItem))
                                {
                                    ScriptProjectItem scriptItem = (ScriptProjectItem)dispatchItem;
                                    // Matching compares only build config, project file (both
                                    // case-insensitive) and the Rebuild flag.
                                    if ( JobMatchesScriptProjectItem(scriptBuilderJob, scriptItem) )
                                    {
                                        Log.MessageCtx(LOG_CTX, "Found job '{0}' for client '{1}'.", scriptBuilderJob.ID.ToString(), machinename.ToLower());
                                        
                                        // A negative SkipConsume opts a job out of binding; zero
                                        // or more lets ConsumeJobs try to merge it with compatible
                                        // pending jobs before dispatch.
                                        if (scriptBuilderJob.SkipConsume >= 0)
                                        {
                                            // Only this job is tried as the anchor, but its
                                            // partners come from every candidate; when a bind
                                            // succeeds, Bind has already enqueued a new consumer
                                            // job.
                                            Int32 consumedCount = ConsumeJobs(scriptBuilderJob);
                                            if (consumedCount > 0)
                                            {
                                                // Pick job
                                                IJob job = base.PendingJobs.Single(j => (j.ID == scriptBuilderJob.ConsumedByJobID));
                                                // The consumer job is looked up by the
                                                // ConsumedByJobID of the matched job; Single throws
                                                // unless exactly one pending job has that ID.
                                                Log.MessageCtx(LOG_CTX,"Instead of giving out job {0} we have combined {1} jobs and will give {2} to {3}", scriptBuilderJob.ID, consumedCount, job.ID, machinename.ToLower());
                                                return job;
                                            }
                                        }
                                        
                                        // Reached when binding is disabled for the job or nothing
                                        // could be merged, so the matched job goes out unchanged.
                                        return scriptBuilderJob;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No group means nothing is dispatched to this machine; the method falls
                    // through and returns null.
                    Log.ErrorCtx(LOG_CTX, "Client '{0}' doesn't have any dispatch groups registered, scriptbuilder does not support a 'fallback' - setup the dispatch groups.", machinename.ToLower());
                }
            }

            // We've come to the end of the priority queue - nothing for this machine.
            return (null);
        }

        /// <summary>
        /// Retrieves the serialisation file used to read/write dispatch scheme
        /// </summary>
        /// <returns></returns>
        public String GetJobManagementFile()
        {
            // Shared by the constructor and by Update, which pass it to DispatchScheme to read or
            // write the scheme.
            return (Config.Environment.Subst((String)Parameters[PARAM_DISPATCH_SCHEME_FILE]));
        }

        /// <summary>
        /// Performs any post-completion processing after an IJob completes.
        /// </summary>
        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            // Jobs merged into the completed one never run themselves, so they take its timing;
            // CleanJobs then expires them together with the consumer, because it uses ProcessedAt
            // plus ProcessingTime.
            foreach (IJob j in Jobs.Where(j => (j.ConsumedByJobID == job.ID)))
            {
                j.CompletedAt = job.CompletedAt;
                j.ProcessedAt = job.ProcessedAt;
                j.ProcessingTime = job.ProcessingTime;
            }

            // The base completion runs after the consumed jobs are updated and before labels are
            // set.
            base.JobCompleted(job, jobResults);
            
            //check to see if we have completed all of the jobs of this project branch for this changelist number
            SetLabels(job);
        }

        /// <summary>
        /// Retrieves the serialisation file used to write label data 
        /// </summary>
        /// <returns></returns>
        public override String GetLabelDataFile()
        {
            // Resolved with the same environment substitution as the other file parameters.
            return (Config.Environment.Subst((String)Parameters[PARAM_LABEL_FILE]));
        }
#endregion // Controller Methods

        #region Private Methods

        /// <summary>
        /// Assigns the default processing host to all of the pending jobs so that the producer can produce results that are machine independent
        /// </summary>
        private void AssignProcessingHostForPendingJobs()
        {
            foreach (ScriptBuilderJob job in this.PendingJobs.Where(j => j is ScriptBuilderJob))
            {
                // Cleared first, so a job whose matching groups have gone from the reloaded scheme
                // ends with no host and triggers the warning below.
                job.ProcessingHost = String.Empty;

                // Groups are scanned in scheme order, and the first group holding a matching
                // script-project item becomes the job's host.
                foreach (DispatchGroup jg in this.DispatchScheme.Groups)
                {
                    foreach (IItem item in jg.Items.Where(i => i is ScriptProjectItem))
                    {
                        ScriptProjectItem scriptProjectItem = (ScriptProjectItem)item;
                        if (JobMatchesScriptProjectItem(job, scriptProjectItem))
                        {
                            // This job can already be handed to this host as the processing host, we don't need to look any further.
                            if (job.ProcessingHost == jg.MachineName)
                                break;

                            // A job is only logged and reassigned when the matching group names a
                            // different machine from the one already stored.
                            Log.MessageCtx(LOG_CTX, "Pending Job {0} now expects to process on processing host {1}", job.ID, jg.MachineName);
                            job.ProcessingHost = jg.MachineName;
                            break;
                        }
                    }

                    // Stops at the first group that produced a host, so later groups with matching
                    // items are ignored.
                    if (!String.IsNullOrEmpty(job.ProcessingHost))
                        break;
                }

                // An empty host after the scan means no group can run this job; it stays pending
                // and is only reported.
                if (String.IsNullOrEmpty(job.ProcessingHost))
                    Log.WarningCtx(LOG_CTX, "No dispatch machine found for pending job {0}", job.ID);
            }
        }

        /// <summary>
        /// Consumes jobs
        /// </summary>
        private Int32 ConsumeJobs(IJob jobToConsume = null)
        {
            // total counts jobs marked consumed; totalConsumerJobs counts the new consumer jobs
            // that absorbed them.
            Int32 total = 0;
            Int32 totalConsumerJobs = 0;
            lock (m_Jobs)
            {
                // Candidates are pending, allow binding, are not yet consumed, and are ordered
                // oldest first; the query is deferred, so it is re-evaluated each time it is
                // enumerated.
                IEnumerable<ScriptBuilderJob> scriptBuilderJobs = Jobs.OfType<ScriptBuilderJob>().Where(j => (j.State == JobState.Pending)).Where(j => (j.SkipConsume >= 0)).Where(j => (j.ConsumedByJobID == Guid.Empty)).OrderBy(j => j.CreatedAt);
                IEnumerable<ScriptBuilderJob> jobsToTry = scriptBuilderJobs;

                // If a job has been specified we bind only against that job
                if (jobToConsume != null)
                {
                    if (!(jobToConsume is ScriptBuilderJob))
                    {
                        Log.ErrorCtx(LOG_CTX, "Cannot consume jobs of this type {0} : {1}", jobToConsume.ID, jobToConsume.GetType());
                        return 0;
                    }
                    else
                    {
                        // An anchor outside the candidate set, for example one already consumed or
                        // with a negative SkipConsume, aborts with zero consumed.
                        if (!jobsToTry.Contains(jobToConsume))
                        {
                            Log.ErrorCtx(LOG_CTX, "Job {0} was asked to be consumed but this is not a candidate job", jobToConsume.ID);
                            return 0;
                        }
                        else
                        {
                            // Only the outer loop is narrowed to the given job; its partners are
                            // still drawn from all candidates.
                            jobsToTry = new List<ScriptBuilderJob>() { (ScriptBuilderJob)jobToConsume };
                        }
                    }
                }

                // Jobs bound earlier in this call are skipped both as anchors and as partners, so
                // no job joins two consumers.
                ISet<ScriptBuilderJob> allJobsConsumed = new HashSet<ScriptBuilderJob>();

                int jobBindingChecks = 0;
                foreach (ScriptBuilderJob bindingJob1 in jobsToTry)
                {
                    if (!allJobsConsumed.Contains(bindingJob1))
                    {
                        // Every other unconsumed candidate is compared with the anchor, so with n
                        // candidates and no bindings the loop makes n*(n-1) checks.
                        IEnumerable<ScriptBuilderJob> otherJobs = scriptBuilderJobs.Where(j => (j != bindingJob1) && (!allJobsConsumed.Contains(j)));
                        ISet<ScriptBuilderJob> jobsToBind = new HashSet<ScriptBuilderJob>();
                        foreach (ScriptBuilderJob bindingJobN in otherJobs)
                        {
                            jobBindingChecks++;
                            if (CanBind(bindingJob1, bindingJobN))
                            {
                                // The set keeps one copy of each job: anchor A binding with B and
                                // then C yields {A, B, C}, a count of 3.
                                jobsToBind.Add(bindingJob1);
                                jobsToBind.Add(bindingJobN);

                                Log.DebugCtx(LOG_CTX, "Job pair can bind ({0} {1}) : {2}|{3}", bindingJob1.ID, bindingJobN.ID, bindingJob1.ScriptProjectFilename, bindingJob1.BuildConfig);
                            }
                        }

                        if (jobsToBind.Any())
                        {
                            // CanBind requires equal SkipConsume, so every member shares this
                            // value, and it acts as the minimum group size; with SkipConsume 3,
                            // the set {A, B} is left alone while {A, B, C} is bound.
                            Int32 expectedJobCount = jobsToBind.First().SkipConsume;
                            if (jobsToBind.Count() >= expectedJobCount)
                            {
                                Log.MessageCtx(LOG_CTX, " ");
                                Log.MessageCtx(LOG_CTX, "==================================");
                                Log.MessageCtx(LOG_CTX, "=== Consuming up to {0,5} jobs ===", jobsToBind.Count());
                                Log.MessageCtx(LOG_CTX, "==================================");
                                IEnumerable<ScriptBuilderJob> jobsConsumed;
                                // Bind builds and enqueues the consumer, or returns null when the
                                // members disagree on a property it requires to be single.
                                ScriptBuilderJob assetBuilderJob = this.Bind(jobsToBind, out jobsConsumed);
                                if (assetBuilderJob != null)
                                {
                                    if (jobsToBind.Count() != jobsConsumed.Count())
                                    {
                                        Log.WarningCtx(LOG_CTX, "Only {0} jobs were consumed out of {1} jobs.", jobsConsumed.Count(), jobsToBind.Count());
                                    }

                                    // Recorded before the next anchor is tried, so those jobs drop
                                    // out of later otherJobs queries.
                                    allJobsConsumed.UnionWith(jobsConsumed);

                                    foreach (ScriptBuilderJob consumedJob in jobsConsumed)
                                    {
                                        Log.MessageCtx(LOG_CTX, "=== {0} is now skipped consumed", consumedJob.ID);
                                        // Each consumed job is linked to the consumer;
                                        // GetSuitableJob and JobCompleted later find the relation
                                        // through ConsumedByJobID.
                                        consumedJob.SetConsumed(assetBuilderJob);
                                        total++;
                                    }
                                    Log.MessageCtx(LOG_CTX, "=== {0} jobs consumed by job {1}", jobsConsumed.Count(), assetBuilderJob.ID);
                                    Log.MessageCtx(LOG_CTX, "==================================");
                                    Log.MessageCtx(LOG_CTX, " ");
                                    totalConsumerJobs++;
                                }
                                else
                                {
                                    Log.ErrorCtx(LOG_CTX, "No consuming jobs created.");
                                }
                            }
                        }
                    }
                }
                // Reports the number of pair comparisons made in this call, which grows with the
                // square of the candidate count.
                Log.MessageCtx(LOG_CTX, "{0} job bindings checked during ScriptBuilder ConsumeJobs", jobBindingChecks);
            }

            if (total > 0)
            {
                Log.MessageCtx(LOG_CTX, " ");
                Log.MessageCtx(LOG_CTX, "=== {0} Total jobs consumed into {1} new jobs ===", total, totalConsumerJobs);
                Log.MessageCtx(LOG_CTX, " ");
                // Persisted once per call and only when at least one job was consumed.
                Save();
            }

            return (total);
        }
        
        /// <summary>
        /// Binds scriptbuilder jobs together
        /// </summary>
        /// <param name="jobsToConsume"></param>
        private ScriptBuilderJob Bind(IEnumerable<ScriptBuilderJob> jobsToConsume, out IEnumerable<ScriptBuilderJob> jobsConsumed)
        {
            // Distinct().Single() throws InvalidOperationException when members differ or the set
            // is empty; for example, jobs with BuildConfig "Debug" and "Release" give two distinct
            // values, and the catch below returns null.
            try
            {
                // Do a distinct check on the properties we want to bind
                String scriptProjectFilename = jobsToConsume.Select(j => j.ScriptProjectFilename).Distinct().Single();
                String buildConfig = jobsToConsume.Select(j => j.BuildConfig).Distinct().Single();
                // Tool is not compared by CanBind or Associated, so members that differ only in
                // Tool reach this line and make the whole bind fail.
                String tool = jobsToConsume.Select(j => j.Tool).Distinct().Single();
                Boolean rebuild = jobsToConsume.Select(j => j.Rebuild).Distinct().Single();

                Boolean requiresPostJobNotification = jobsToConsume.Select(j => j.RequiresPostJobNotification).Distinct().Single();
                Int32 skipConsume = jobsToConsume.Select(j => j.SkipConsume).Distinct().Single();

                // Decide on non distinct properties
                var firstJob = jobsToConsume.First();
                // The first job's commands stand for all members, because Associated has already
                // required equal command sequences, with null treated as empty.
                IEnumerable<String> prebuildCommands = firstJob.PrebuildCommands;
                IEnumerable<String> postbuildCommands = firstJob.PostbuildCommands;
                // Labels are not compared during binding; only the first member's labels are
                // carried over.
                IEnumerable<String> labels = firstJob.Labels;
                // A first job at High priority gives the consumer item Idle priority; any other
                // priority gives Normal.
                Priority priority = (firstJob.Priority == JobPriority.High ? LORVIVIO.Pipeline.Automation.Common.JobManagement.Priority.Idle : LORVIVIO.Pipeline.Automation.Common.JobManagement.Priority.Normal);
                // The triggers of every member are carried to the consumer.
                IEnumerable<ITrigger> triggers = jobsToConsume.Select(j => j.Trigger);
                Int32 maximumRetries = -3; //This is the default value for the number of retries

                // Create our group item.
                ScriptProjectItem item = new ScriptProjectItem(scriptProjectFilename, priority, buildConfig, tool, rebuild, prebuildCommands, postbuildCommands, labels, maximumRetries, requiresPostJobNotification, false);

                // Try to get our branch so we can create our consumer job.
                IProject project;
                IBranch branch;
                // Project and branch come from the first member; CanBind has already required that
                // all members share the project and branch names, ignoring case.
                if (jobsToConsume.First().GetProjectAndBranch(Options, Log, out project, out branch))
                {
                    // Create our consumer job.
                    ScriptBuilderJob consumerJob = new ScriptBuilderJob(triggers, item, branch);
                    // Enqueued as a normal job, which is how GetSuitableJob can then find it in
                    // PendingJobs by ID.
                    this.EnqueueJob(consumerJob);

                    jobsConsumed = jobsToConsume;
                    return consumerJob;
                }
                else
                {
                    Log.ErrorCtx(LOG_CTX, "Job binding: Couldn't derive project and branch for assetbuilder job");
                    jobsConsumed = null;
                    return null;
                }
            }
            catch (InvalidOperationException ex)
            {
                // Disagreeing properties are logged with the exception, and the method falls
                // through to return null with no consumed jobs.
                Log.ToolExceptionCtx(LOG_CTX, ex, "Distinct binding of jobs has non single properties that would be bound");
            }

            jobsConsumed = null;
            return null;
        }

        /// <summary>
        /// Returns true if two jobs are associated.
        /// </summary>
        /// <param name="job1"></param>
        /// <param name="job2"></param>
        /// <returns></returns>
        public override bool Associated(IJob job1, IJob job2)
        {
            // Jobs of any other type are never associated.
            if (!(job1 is ScriptBuilderJob))
                return (false);

            if (!(job2 is ScriptBuilderJob))
                return (false);

            ScriptBuilderJob scriptJob1 = (ScriptBuilderJob)job1;
            ScriptBuilderJob scriptJob2 = (ScriptBuilderJob)job2;

            // The triggers' exact runtime types are compared, so two different trigger classes
            // never associate even if both implement IChangelistTrigger.
            if (scriptJob1.Trigger.GetType() != scriptJob2.Trigger.GetType())
                return (false);

            // Role, project file, build config, rebuild and notification flags must all match
            // exactly; the filename test here is case-sensitive, unlike
            // JobMatchesScriptProjectItem.
            if (scriptJob1.Role != scriptJob2.Role)
                return (false);

            if (scriptJob1.ScriptProjectFilename != scriptJob2.ScriptProjectFilename)
                return (false);

            if (scriptJob1.BuildConfig != scriptJob2.BuildConfig)
                return (false);

            if (scriptJob1.Rebuild != scriptJob2.Rebuild)
                return (false);

            if (scriptJob1.RequiresPostJobNotification != scriptJob2.RequiresPostJobNotification)
                return (false);

            // Null and empty command lists count as equal, and non-null lists must match element
            // by element in order: null versus [] associates, ["a","b"] versus ["b","a"] does not.
            if (job1.PrebuildCommands == null)
            {
                if (job2.PrebuildCommands != null && job2.PrebuildCommands.Any())
                    return (false);
            }
            else if (job2.PrebuildCommands == null)
            {
                if (job1.PrebuildCommands.Any())
                    return (false);
            }
            else if (!(job1.PrebuildCommands.SequenceEqual(job2.PrebuildCommands)))
            {
                return (false);
            }

            // Postbuild commands follow the same null-as-empty and in-order rules as prebuild
            // commands.
            if (job1.PostbuildCommands == null)
            {
                if (job2.PostbuildCommands != null && job2.PostbuildCommands.Any())
                    return (false);
            }
            else if (job2.PostbuildCommands == null)
            {
                if (job1.PostbuildCommands.Any())
                    return (false);
            }
            else if (!(job1.PostbuildCommands.SequenceEqual(job2.PostbuildCommands)))
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Returns true iff two scriptBuilderJobs can be bound into one combined scriptBuilderJob
        /// </summary>
        private Boolean CanBind(ScriptBuilderJob job1, ScriptBuilderJob job2)
        {
            // Project and branch names are compared ignoring case under the current culture.
            if (!job1.ProjectName.Equals(job2.ProjectName, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            if (!job1.BranchName.Equals(job2.BranchName, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            // A negative SkipConsume on either job opts it out of binding.
            if (job1.SkipConsume < 0)
            {
                return false;
            }
            if (job2.SkipConsume < 0)
            {
                return false;
            }
            // Equal SkipConsume lets Bind's Single() on that property succeed and gives every
            // member the same minimum-group threshold in ConsumeJobs.
            if (job1.SkipConsume != job2.SkipConsume)
            {
                return false;
            }
            // Only changelist-triggered jobs are merged.
            if (!(job1.Trigger is IChangelistTrigger))
            { 
                return false;
            }
            if (!(job2.Trigger is IChangelistTrigger))
            {
                return false;
            }

            // Associated runs last, after the cheaper name and flag checks.
            if (!Associated(job1, job2))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create a ScriptBuilderJob from the specified Changelist for each DispatchItem.
        /// </summary>
        /// <param name="changelist"></param>
        /// <param name="changeListFileMappings"></param>
        /// <returns></returns>
        private int CreateJobsForChangelist(Changelist changelist, IEnumerable<FileMapping> changeListFileMappings)
        {
            // Update passes only the files under monitored paths, so this branch is taken when
            // none of the changelist's files fall under a monitored path.
            if (!changeListFileMappings.Any())
            {
                Log.ErrorCtx(LOG_CTX, "No files in changelist : this is unexpected.");
                return 0;
            }

            // One group ID is shared by every job created for this changelist, across all dispatch
            // groups.
            Guid groupID = Guid.NewGuid();
            int jobsCreatedCount = 0;

            // loop through each DispatchGroup
            foreach (DispatchGroup dispatchGroup in this.DispatchScheme.Groups)
            {
                Log.MessageCtx(LOG_CTX, "Considering dispatch group '{0}', which has {1} items", dispatchGroup.Name, dispatchGroup.Items.Count());
                Log.MessageCtx(LOG_CTX, "Creating ScriptBuilderJobs from changelist {0} with the following {1} files:", changelist.Number, changeListFileMappings.Count());
                foreach (FileMapping mapping in changeListFileMappings)
                {
                    Log.MessageCtx(LOG_CTX, "\t'{0}'", mapping.DepotFilename);
                }

                // The same depot file list goes into every job created for the changelist.
                ICollection<String> changeListFilenames = new List<String>();
                changeListFileMappings.ForEach(fm => changeListFilenames.Add(fm.DepotFilename));
                
                int scriptProjectCount;
                // Counts jobs created in this group; it serves both as the 1-based progress number
                // in the log and as this group's share of the total.
                int jobID = 0;

                // Get any items that are script project related
                IEnumerable<IItem> untypedDispatchItems = dispatchGroup.Items.Where(dg => dg is ScriptProjectItem);
                // Counts every script-project item, including those with MonitoringPaths off, so
                // with three items and one not monitoring the log shows 1/3 and 2/3.
                scriptProjectCount = untypedDispatchItems.Count();

                // Create jobs based on item type.
                Log.MessageCtx(LOG_CTX, " ");
                foreach (IItem untypedDispatchItem in untypedDispatchItems)
                {
                    ScriptProjectItem scriptProjectItem = (ScriptProjectItem)untypedDispatchItem;

                    // Only items flagged MonitoringPaths produce jobs; an item listed in two
                    // dispatch groups produces two jobs.
                    if (scriptProjectItem.MonitoringPaths)
                    {
                        Log.MessageCtx(LOG_CTX, "Creating ScriptBuilderJob ({0}/{1}) for {2} from changelist {3} : ({4,12}) : \t{5}",
                            jobID + 1,
                            scriptProjectCount,
                            dispatchGroup.MachineName,
                            changelist.Number, scriptProjectItem.BuildConfig,
                            scriptProjectItem.ScriptProjectFilename);

                        // The job is bound to the task's configured branch, not a branch derived
                        // from the changelist.
                        ScriptBuilderJob newJob = new ScriptBuilderJob(changelist, changeListFilenames, scriptProjectItem, Options.Branch, MonitoredPaths, groupID);
                        this.EnqueueJob(newJob);
                        jobID++;
                    }
                }
                // Adds this group's jobs to the changelist total that Update sums.
                jobsCreatedCount += jobID;
            } // DispatchGroup enumeration
            Log.MessageCtx(LOG_CTX, "Created {0} total jobs for CL {1}", jobsCreatedCount, changelist.Number);

            return (jobsCreatedCount);
        }

        /// <summary>
        /// Clean expired jobs from the system.
        /// </summary>
        private void CleanJobs()
        {
            // Both values are unboxed as Int32, so the settings must hold integers.
            Int32 hours = (Int32)Parameters[PARAM_HOURS_JOB];
            Int32 hoursToKeepPending = (Int32)Parameters[PARAM_HOURS_TO_KEEP_PENDING_JOBS];

            // Both cutoffs are measured back from UTC now; hours = 48 puts the completed-job
            // cutoff 48 hours before DateTime.UtcNow.
            DateTime expire = DateTime.UtcNow - TimeSpan.FromHours((Double)hours);
            DateTime deleteEditboxFilesIfPendingOlderThan = DateTime.UtcNow - TimeSpan.FromHours((Double)hoursToKeepPending);

            lock (m_Jobs)
            {
                foreach (IJob job in Jobs)
                {
                    // A pending job has not been processed yet: the pending limit below applies to it.
                    DateTime date = job.ProcessedAt + job.ProcessingTime;
                    // Non-pending jobs, consumed ones included, are judged by ProcessedAt plus
                    // ProcessingTime, which JobCompleted copies onto consumed jobs.
                    if (JobState.Pending != job.State && date.IsEarlierThan(expire))
                    {
                        CleanJob(job);
                    }
                }

                // Second pass: pending jobs are judged by CreatedAt against the separate pending
                // cutoff and logged as they go.
                foreach (IJob job in Jobs)
                {
                    if (job.State == JobState.Pending)
                    {
                        if (job.CreatedAt.IsEarlierThan(deleteEditboxFilesIfPendingOlderThan))
                        {
                            Log.WarningCtx(LOG_CTX, "A Job {0} was found to be in state pending for more than {1} hours. It has been cleaned.", job.ID, hoursToKeepPending);
                            CleanJob(job);
                        }
                    }
                }

                // We need to remove additional jobs that have been consumed by other jobs, that no longer exist
                foreach (IJob job in Jobs.Where(j => j.State == JobState.Consumed))
                {
                    // Consumed jobs whose consumer is no longer in Jobs are cleaned; since this
                    // runs after the two passes above, a consumer removed there takes its consumed
                    // jobs with it in the same call.
                    IJob consumedByJob = Jobs.Where(j => j.ID == job.ConsumedByJobID).FirstOrDefault();
                    if (consumedByJob == null)
                    {
                        CleanJob(job);
                    }
                }

                // Get the jobIDs of existing jobs
                SortedSet<Guid> jobIDs = new SortedSet<Guid>(Jobs.Select(job=>job.ID));

                // Find the JobResults that don't have a job
                lock (m_JobResults)
                {
                    // The orphaned results are copied into an array first, so m_JobResults is not
                    // changed while it is being enumerated.
                    IJobResult[] removeJobResults = m_JobResults.Where(jobResult => !jobIDs.Contains(jobResult.JobId)).ToArray();
                    foreach (IJobResult result in removeJobResults)
                        m_JobResults.Remove(result);
                }
            }
        }

        /// <summary>
        /// Clean up expired job.
        /// </summary>
        /// <param name="job"></param>
        private void CleanJob(IJob job)
        {
            lock (m_Jobs)
            {
                // m_Jobs holds priority/job pairs; only the first pair with this ID is removed,
                // and the Count check avoids First throwing when none exists.
                IEnumerable<KeyValuePair<JobPriority, IJob>> list = m_Jobs.Where(j => (j.Value.ID.Equals(job.ID)));
                if (list.Count() > 0)
                    m_Jobs.Remove(list.First());
            } // lock (m_Jobs)

            // Job files are cleaned outside the lock, even when no matching entry was found in
            // m_Jobs.
            FileTransferService.CleanJobFiles(this.Config, job, Log);
        }

        /// <summary>
        /// Return the settings filename.
        /// </summary>
        /// <returns></returns>
        private String GetSettingsFilename()
        {
            // The name comes from the runtime type, so a derived task would read its own XML from
            // the same tools-config folder.
            return (Path.Combine(Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", GetType().Name)));
        }

        /// <summary>
        /// Load monitored path(s).
        /// </summary>
        private void LoadMonitoringLocations()
        {
            (MonitoredPaths as List<String>).Clear();

            // The path is environment-substituted like the other file parameters.
            String filename = Config.Environment.Subst((String)Parameters[PARAM_MONITOR_PATH_FILE]);

            // A missing file is logged, and the load stops with no locations monitored.
            if (!File.Exists(filename) && MonitoredPaths.Count() == 0)
            {
                Log.ErrorCtx(LOG_CTX, "Monitoring file does not exist ({0}).  Script Builder task will not be monitoring any locations.", filename);
                return;
            }

            // The write time is stored after each check, so the next load logs again only if the
            // file has changed since then.
            DateTime modificationTime = File.GetLastWriteTime(filename);
            bool logging = MonitoringFileLastModified != modificationTime;

            // The banner is suppressed on the first load, when the stored time is still MinValue.
            if (logging && MonitoringFileLastModified != DateTime.MinValue)
            {
                Log.MessageCtx(LOG_CTX, " ");
                Log.MessageCtx(LOG_CTX, "*** Monitoring paths may have been modified : {0} ***", filename);
                Log.MessageCtx(LOG_CTX, " ");
            }

            MonitoringFileLastModified = modificationTime;

            // Each location element anywhere in the document counts; one without a path attribute
            // makes Attribute return null, and reading Value then throws NullReferenceException.
            XDocument doc = XDocument.Load(filename);
            ICollection<String> monitoredPaths = new List<String>();

            // Get all available locations
            foreach (XElement elem in doc.Descendants("location"))
            {
                String path = elem.Attribute("path").Value;
                if (logging)
                {
                    Log.MessageCtx(LOG_CTX, "Monitoring Path: {0}", path);
                }
                monitoredPaths.Add(path);
            }

            // Process paths based on branch variables.
            ISet<String> realMonitoredPaths = new HashSet<string>();
            foreach (String monitoredPath in monitoredPaths)
            {
                // Evaluate the branch path within the context of the specified name
                String coreBranchName = Options.Branch.Name; // Force core project to use specified branch.
                // The check sits inside the loop, so it only throws ArgumentException when at
                // least one location is listed and the configured branch is missing from the core
                // project.
                if (!Options.CoreProject.Branches.ContainsKey(coreBranchName)) 
                    throw new ArgumentException(String.Format("Core project does not have branch '{0}' defined.", coreBranchName));

                IBranch coreBranch = Options.CoreProject.Branches[coreBranchName];
                // Branch variables are substituted first and operating-system variables are
                // expanded second, giving the client path that is then mapped.
                String branchPath = coreBranch.Environment.Subst(monitoredPath);
                branchPath = Environment.ExpandEnvironmentVariables(branchPath); // Core project points to client root, environment doesn't expand this for us.
                if (logging)
                {
                    Log.MessageCtx(LOG_CTX, "Core project evaluated monitoring path: {0}", branchPath);
                }
                // The set drops paths that evaluate to the same string.
                realMonitoredPaths.Add(branchPath);
            }

            if (realMonitoredPaths.Any())
            {
                // Paths that Perforce cannot map are dropped, and "/..." is removed, so
                // "//depot/proj/script/..." becomes the prefix "//depot/proj/script" that Update
                // matches with StartsWith.
                FileMapping[] mappings = FileMapping.Create(P4, realMonitoredPaths.ToArray());
                (MonitoredPaths as List<String>).AddRange(mappings.Where(fm => fm.Mapped).Select(fm => fm.DepotFilename.Replace("/...", String.Empty)));
                if (logging)
                {
                    Log.MessageCtx(LOG_CTX, " ");
                    Log.MessageCtx(LOG_CTX, "{0} MONITORING PATHS", MonitoredPaths.Count());
                    foreach (String monitoredPath in MonitoredPaths)
                    {
                        Log.MessageCtx(LOG_CTX, "\tMonitoring depot path: {0}", monitoredPath);
                    }
                    Log.MessageCtx(LOG_CTX, " ");
                }
            }
            else
            {
                // With nothing to map, MonitoredPaths stays empty, and Update then creates no
                // jobs.
                Log.ErrorCtx(LOG_CTX, "There are no monitoring locations, please examine your monitoring file {0}", filename);
            }
        }
        #endregion // Private Methods

        #region Static Controller Methods
        /// <summary>
        /// Determines whether a script builder job matches a given script project item
        /// </summary>
        /// <param name="scriptBuilderJob"></param>
        /// <param name="solutionProjectItem"></param>
        /// <returns></returns>
        public static bool JobMatchesScriptProjectItem(ScriptBuilderJob scriptBuilderJob, ScriptProjectItem solutionProjectItem)
        {
            // BuildConfig and project filename are compared ignoring case, so "Release" matches
            // "release", while Rebuild must be equal; Tool and command lists play no part in the
            // match.
            if (String.Compare(solutionProjectItem.BuildConfig, scriptBuilderJob.BuildConfig, true) != 0 ||
                String.Compare(solutionProjectItem.ScriptProjectFilename, scriptBuilderJob.ScriptProjectFilename, true) != 0 ||
                solutionProjectItem.Rebuild != scriptBuilderJob.Rebuild)
                return false;

            return true;
        }
        #endregion // Static Controller Methods
    }
}
