/*
 * Polls an automation service's monitor endpoint and turns its task statuses into views for a web
 * portal. These views are a flat job list, a grid grouped by trigger and by a per-job-type column
 * key, per-host daily statistics (also as CSV text), and single-job lookups. GetAllJobsFromMonitor
 * is the shared source: each call fetches the monitor again and rebuilds the ConsumerJobs and
 * JobResults dictionaries as a side effect. GetAllJobsGrouped reads those dictionaries only after
 * it has called it. A grouped result can be written to, and read back from, a JSON file under the
 * web root named by the view's alias. The small model classes carry the subset of job and trigger
 * data that gets serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.IO;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Configuration.Automation;
using System.Web;
using Newtonsoft.Json;
using System.Text;

namespace LORVIVIO.ToolsPortal.Classes
{
    #region Automation Wrapper Class

    /// <summary>
    /// Automation services helper class
    /// </summary>
    public class AutomationWrapper
    {
        #region Properties

        /// <summary>
        /// Monitor Admin Servers's host address
        /// </summary>
        public Uri MonitorAdminServerHost { get; private set; }

        /// <summary>
        /// Automation Consumer instance
        /// </summary>
        public AutomationAdminConsumer AutomationConsumer { get; private set; }

        /// <summary>
        /// Determines whether the automation service is up
        /// </summary>
        public bool ServiceIsUp { get; private set; }

        /// <summary>
        /// Automation dashboard details
        /// </summary>
        public IAutomationServiceViewConfig AutomationServiceView { get; private set; }

        /// <summary>
        /// Jobs dictionary for those with a non-null ConsumedByJobID
        /// </summary>
        private IDictionary<string, SimplifiedJobModel> ConsumerJobs { get; set; }

        /// <summary>
        /// Job results dictionary keyed on JobID
        /// </summary>
        private IDictionary<string, JobResult> JobResults { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Automation wrapper for a given automation service view
        /// </summary>
        /// <param name="automationServiceView"></param>
        public AutomationWrapper(IAutomationServiceViewConfig automationServiceView)
            : this(new Uri(automationServiceView.Service.ServerHost))
        {
            // Only this constructor sets the view. A wrapper built from a bare Uri leaves it null,
            // so it cannot use GetAllJobsFromMonitor, GetServerStatsPerHost or the store and
            // retrieve methods, which read FilterKey or WebAlias. The chained constructor has
            // already polled the monitor by the time this line runs.
            this.AutomationServiceView = automationServiceView;
        }

        /// <summary>
        /// Automation wrapper to provide simple helper method to get job data
        /// </summary>
        public AutomationWrapper(Uri serverHost)
        {
            MonitorAdminServerHost = new Uri(serverHost + ConfigurationManager.AppSettings["AutomationController"]);

            AutomationConsumer = new AutomationAdminConsumer(MonitorAdminServerHost);
            // This call only decides ServiceIsUp, and its result is discarded. Every later method
            // calls Monitor again, so the flag reflects the service only as it was at
            // construction.
            IEnumerable<TaskStatus> taskStatuses = AutomationConsumer.Monitor();

            // A null result and an empty sequence both count as down. Any non-empty response
            // counts as up.
            if (taskStatuses == null || taskStatuses.Count() == 0)
            {
                this.ServiceIsUp = false;
            }
            else
            {
                this.ServiceIsUp = true;
            }
        }
        #endregion

        #region Controller Methods

        /// <summary> 
        /// Flatmap the internal datacontract to get all job's and linked trigger per job.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IJob> GetAllJobsFromMonitor()
        {
            // Starts as an empty list, and each task status's list is chained on with Concat. The
            // per-task lists are filled eagerly, so the returned sequence only walks lists that
            // already exist.
            IEnumerable<IJob> allJobs = new List<IJob>();

            IEnumerable<TaskStatus> monitor = AutomationConsumer.Monitor();
            // Both dictionaries are replaced on every call, so they always describe the most
            // recent monitor fetch. GetAllJobsGrouped hands them on unchanged.
            this.ConsumerJobs = new Dictionary<string, SimplifiedJobModel>();
            this.JobResults = new Dictionary<string, JobResult>();
            foreach (TaskStatus taskstatus in monitor)
            {
                IList<IJob> jobs = new List<IJob>();

                foreach (Job job in taskstatus.Jobs)
                {
                    // filter out jobs with MultiTrigger as they are stored in Jira
                    if (job.Trigger is IMultiTrigger)
                    {
                        // Multi-trigger jobs never appear in the returned list and are kept only
                        // here, keyed by job ID text. Dictionary.Add throws if the same job ID
                        // turns up in two task statuses.
                        this.ConsumerJobs.Add(job.ID.ToString(), new SimplifiedJobModel(job));
                    }
                    else if (this.AutomationServiceView.FilterKey != null)
                    {
                        // FilterKey must name a public property of the job's runtime type, and
                        // that property must hold a string. The comparison is plain string
                        // equality, so a null property value matches only a null FilterValue. Jobs
                        // kept through this branch get the same empty-host substitution as below.
                        if ((string)job.GetType().GetProperty(this.AutomationServiceView.FilterKey).GetValue(job, null) == this.AutomationServiceView.FilterValue)
                        {
                            if (job.ProcessingHost == null || job.ProcessingHost == string.Empty)
                            {
                                // The host placeholder matters because GetServerStatsPerHost uses
                                // ProcessingHost as a dictionary key. If the setting is absent,
                                // the host stays null.
                                job.ProcessingHost = ConfigurationManager.AppSettings["EmptyProcessingHostString"];
                            }
                            // The job objects from the monitor are changed in place by the host
                            // substitution before they are collected.
                            jobs.Add(job);
                        }
                    }
                    else
                    {
                        // Without a FilterKey every non-multi-trigger job is kept.
                        if (job.ProcessingHost == null || job.ProcessingHost == string.Empty)
                        {
                            job.ProcessingHost = ConfigurationManager.AppSettings["EmptyProcessingHostString"];
                        }
                        jobs.Add(job);
                    }

                }

                allJobs = allJobs.Concat(jobs);
                foreach (LORVIVIO.Pipeline.Automation.Common.Jobs.IJobResult jr in taskstatus.JobResults)
			    {
                    // Each result is cast to the concrete JobResult type. A result of any other
                    // IJobResult implementation throws InvalidCastException here.
                    JobResult jobresult = ((JobResult)jr);

                    // The first result seen for a job ID wins, and later duplicates from other
                    // task statuses are silently ignored. Duplicate job IDs in ConsumerJobs throw
                    // instead.
                    if (!this.JobResults.ContainsKey(jobresult.JobId.ToString()))
                    {
                        this.JobResults.Add(jobresult.JobId.ToString(), jobresult);
                    }
			    }

            }
            return allJobs;
        }

        /// <summary>
        /// Group all the jobs and triggers for a given monitor
        /// </summary> 
        public AutomationGroupedJobs GetAllJobsGrouped()
        {
            // The constructor stamps GeneratedAt with the current UTC time and creates an empty
            // ColumnGroups.
            AutomationGroupedJobs groupedJobs = new AutomationGroupedJobs();
            IDictionary<string, AutomationTriggerGroupedJobs> triggerGroup = new Dictionary<string, AutomationTriggerGroupedJobs>();

            // When the service was down at construction, no jobs are fetched. The dictionaries
            // copied below then come from an earlier call, or are null if GetAllJobsFromMonitor
            // never ran on this instance.
            if (this.ServiceIsUp)
            {
                foreach (IJob job in GetAllJobsFromMonitor())
                {
                    // A consumed job stays in the grid only when the job that consumed it is one
                    // of the multi-trigger jobs collected in ConsumerJobs. Otherwise it is
                    // dropped.
                    if (job.State == JobState.SkippedConsumed)
                    {
                        if(!this.ConsumerJobs.ContainsKey(job.ConsumedByJobID.ToString()))
                        {
                            continue;
                        }
                    }

                    // Jobs without a trigger are not placed in any group or column.
                    if (job.Trigger != null)
                    {
                        string triggerId = job.Trigger.TriggerId.ToString();
                        // An empty trigger ID falls back to the trigger time in ticks. Such jobs
                        // share a group only when their TriggeredAt values are identical to the
                        // tick.
                        if (triggerId == Guid.Empty.ToString())
                        {
                            triggerId = job.Trigger.TriggeredAt.Ticks.ToString();
                        }

                        // create trigger group if it does not exist
                        if (!triggerGroup.ContainsKey(triggerId))
                        {
                            triggerGroup.Add(triggerId, new AutomationTriggerGroupedJobs());
                            // The first job seen for a trigger supplies the group's header model.
                            // Its trigger time is what the final ordering sorts on.
                            triggerGroup[triggerId].GroupJobTrigger = new SimplifiedJobTriggerModel(job);
                        }

                        // add job to the trigger group by job type if it does not exist (the not exist test might not be needed)
                        if (triggerGroup.ContainsKey(triggerId))
                        {
                            // For example, a CodeBuilder2Job with solution "Game.sln", platform
                            // "Win64" and config "Release" gets the key "Game.sln | Win64 |
                            // Release".
                            string groupKey = ConstructGroupKey(job);
                            // Only the first job per trigger and key is kept. A later job with the
                            // same key in the same trigger group is ignored.
                            if (!triggerGroup[triggerId].GroupJobsDict.ContainsKey(groupKey))
                            {
                                triggerGroup[triggerId].GroupJobsDict.Add(groupKey, new SimplifiedJobModel(job));
                            }

                            // create  master group if it does not exist
                            if (!groupedJobs.ColumnGroups.ContainsKey(groupKey))
                            {
                                // Column groups span all triggers. The value stays empty unless
                                // the first job to create the column is an integrator job.
                                groupedJobs.ColumnGroups.Add(groupKey, string.Empty);

                                if (job is IntegratorJob)
                                {
                                    // This runs one Perforce query per new integrator column and
                                    // stores the rendered HTML table as the column's value.
                                    groupedJobs.ColumnGroups[groupKey] = GetBranchSpecInfo(((IntegratorJob)job).Integration);
                                }
                            }
                        }
                    }
                }
            }

            groupedJobs.ConsumerJobs = this.ConsumerJobs;
            groupedJobs.JobResults = this.JobResults;
            // Trigger groups are ordered newest trigger first, using the header job's trigger
            // time.
            groupedJobs.TriggerGroups = triggerGroup.Values.OrderByDescending(x => x.GroupJobTrigger.Trigger.TriggeredAt).ToList();
            return groupedJobs;
        }

        /// <summary>
        /// Store/Update automation groupJobs object to a static JSON file
        /// </summary>
        public void StoreGroupedJobs(AutomationGroupedJobs automationGroupedJobs)
        {
            // The path is the web root plus the path setting, the view alias and the extension,
            // concatenated with no separator added, so the path setting must end with one.
            // HttpContext.Current must exist, which ties this method to a request.
            string StaticJsonFile = HttpContext.Current.Server.MapPath("~/") + ConfigurationManager.AppSettings["JobMatrixStaticFilePath"] + this.AutomationServiceView.WebAlias + ConfigurationManager.AppSettings["JobMatrixStaticExtension"];
            // Any failure, including a missing folder or a serialization error, is swallowed, and
            // the caller gets no signal that nothing was written.
            try
            {                
                // Create the file
                using (StreamWriter sw = File.CreateText(StaticJsonFile))
                {                    
                    // Serialize the AutomationGroupedJobs object to JSON
                    string output = JsonConvert.SerializeObject(automationGroupedJobs);                    
                    // ToArray turns the JSON string into a char array. The file receives the same
                    // text.
                    sw.Write(output.ToArray());     // Save converted JSON to file
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Retrieve stored grouped jobs for views
        /// </summary>
        /// <returns>AutomationGroupedJobs object retrieved from static file</returns>
        public AutomationGroupedJobs RetrieveGroupedJobs()
        {
            // Builds the same path as StoreGroupedJobs, so a view reads back what its own alias
            // stored.
            string StaticJsonFile = HttpContext.Current.Server.MapPath("~/") + ConfigurationManager.AppSettings["JobMatrixStaticFilePath"] + this.AutomationServiceView.WebAlias + ConfigurationManager.AppSettings["JobMatrixStaticExtension"];            
            // Stays null when the file is missing, unreadable or not valid JSON, because the catch
            // below swallows every exception.
            AutomationGroupedJobs jobs = null;
            try
            {                
                using (StreamReader sr = File.OpenText(StaticJsonFile))     // Create and open access to file
                {     
                    // Deserialized the AutomationGroupedJobs object from the opened file
                    jobs = JsonConvert.DeserializeObject<AutomationGroupedJobs>(sr.ReadToEnd());
                    sr.Close();
                }
            }
            catch (Exception)
            {
            }
            return jobs;
        }

        /// <summary>
        /// Short cut to get a particular job from the monitor
        /// </summary>
        /// <param name="jobId">job id</param>
        /// <returns></returns>
        public Job GetJobFromMonitor(string jobId)
        {
            Job returnedJob = null;            
            // A string that is not a GUID throws FormatException, and null throws
            // ArgumentNullException, before the monitor is called.
            Guid searchId = new Guid(jobId);

            // This is a fresh fetch. Unlike GetAllJobsFromMonitor, it applies no filter and no
            // host substitution, and it leaves the dictionaries alone, so multi-trigger jobs can
            // be found here too.
            IEnumerable<TaskStatus> monitor = AutomationConsumer.Monitor();

            foreach (TaskStatus taskstatus in monitor)
            {
                foreach (Job job in taskstatus.Jobs)
                {
                    if (job.ID == searchId)
                    {
                        returnedJob = job;
                        // This break leaves only the inner loop. The check below stops the outer
                        // loop once a match exists.
                        break;
                    }
                }

                if (returnedJob != null)
                {
                    break;
                }
            }

            // Null when no task status holds a job with that ID.
            return returnedJob;
        }

        /// <summary>
        /// Provide some stats on the server for the 
        /// </summary>
        public IEnumerable<AutomationHostStats> GetServerStatsPerHost()
        {
            // Uses the filtered list, so multi-trigger jobs and jobs rejected by the view's filter
            // are not counted. It also needs AutomationServiceView to be set.
            IEnumerable<IJob> jobs = GetAllJobsFromMonitor();
            IDictionary<string, IDictionary<string, AutomationDailyStats>> hostStats = new Dictionary<string, IDictionary<string, AutomationDailyStats>>();
            IDictionary<string, DateTime> jobsDate = new Dictionary<string, DateTime>();
            foreach (IJob job in jobs)
            {
                // The day is cut off before conversion. A Local or Unspecified time is treated as
                // local, so with a UTC+2 offset local midnight becomes 22:00 UTC on the previous
                // day. A Utc-kind time is unchanged.
                DateTime jobDate = job.CreatedAt.Date.ToUniversalTime();
                // The sortable universal "u" text of that instant is the day key shared by both
                // dictionaries.
                string jobDateKey = jobDate.ToString("u");
                // Collects every day seen on any host, so that each host can later be padded to
                // the same set of days.
                if (!jobsDate.ContainsKey(jobDateKey))
                    jobsDate.Add(jobDateKey, jobDate);

                // The host name is the outer key, so a null ProcessingHost throws here. Only an
                // app-setting substitution in GetAllJobsFromMonitor prevents that.
                if (!hostStats.ContainsKey(job.ProcessingHost))
                {
                    IDictionary<string, AutomationDailyStats> dailyJobs = new Dictionary<string, AutomationDailyStats>();
                    dailyJobs.Add(jobDateKey, new AutomationDailyStats(jobDate));
                    hostStats.Add(job.ProcessingHost, dailyJobs);
                }
                else if (!hostStats[job.ProcessingHost].ContainsKey(jobDateKey))
                {
                    hostStats[job.ProcessingHost][jobDateKey] = new AutomationDailyStats(jobDate);
                }

                // Every job counts as created, whatever its state.
                hostStats[job.ProcessingHost][jobDateKey].CreatedJobs++;

                if (job.State == JobState.Completed)
                {
                    // A completed job counts as completed only when its completion time is not in
                    // the future. Otherwise it falls through to the chain below, where no branch
                    // matches Completed, so it counts only as created.
                    if (job.CompletedAt.ToUniversalTime() <= DateTime.UtcNow)
                    {
                        hostStats[job.ProcessingHost][jobDateKey].CompletedJobs++;
                        hostStats[job.ProcessingHost][jobDateKey].TotalProcessingTime += job.ProcessingTime.TotalMilliseconds;
                        // Lag is completion minus creation in raw ticks, ignoring DateTimeKind.
                        // For example, a job created at 10:00 and completed at 10:05 adds 300000
                        // ms.
                        hostStats[job.ProcessingHost][jobDateKey].TotalLagTime += (new TimeSpan(job.CompletedAt.Ticks - job.CreatedAt.Ticks)).TotalMilliseconds;
                        // Skips the state chain so that a completed job is counted once.
                        continue;
                    }
                }

                // States not listed here add only to CreatedJobs.
                if (job.State == JobState.Pending)
                {
                    hostStats[job.ProcessingHost][jobDateKey].PendingJobs++;
                }
                else if (job.State == JobState.Assigned)
                {
                    hostStats[job.ProcessingHost][jobDateKey].AssignedJobs++;
                }
                else if (job.State == JobState.Errored)
                {
                    hostStats[job.ProcessingHost][jobDateKey].ErroredJobs++;
                }
                else if (job.State == JobState.Skipped)
                {
                    hostStats[job.ProcessingHost][jobDateKey].SkippedJobs++;
                }
                else if (job.State == JobState.SkippedConsumed)
                {
                    hostStats[job.ProcessingHost][jobDateKey].SkippedConsumedJobs++;
                }
                else if (job.State == JobState.Aborted)
                {
                    hostStats[job.ProcessingHost][jobDateKey].AbortedJobs++;
                }
                else if (job.State == JobState.ClientError)
                {
                    hostStats[job.ProcessingHost][jobDateKey].ClientErroredJobs++;
                }
            }

            IList<AutomationHostStats> automationStats = new List<AutomationHostStats>();
            foreach (System.Collections.Generic.KeyValuePair<string, IDictionary<string, AutomationDailyStats>> hostStat in hostStats)
            {
                // Each host gets a zero row for every day it had no jobs, so all hosts list the
                // same days.
                foreach (System.Collections.Generic.KeyValuePair<string, DateTime> jobDate in jobsDate)
                {
                    if (!hostStat.Value.ContainsKey(jobDate.Key))
                    {
                        hostStat.Value.Add(jobDate.Key, new AutomationDailyStats(jobDate.Value));
                    }
                }

                // Days are ordered oldest first.
                IEnumerable<AutomationDailyStats> dailyStats = hostStat.Value.Values.OrderBy(x => x.Date).ToList();
                automationStats.Add(new AutomationHostStats(hostStat.Key, dailyStats));
                // The list is re-sorted after each host is added, so the returned list is ordered
                // by host name.
                automationStats = automationStats.OrderBy(x => x.HostName).ToList();
            }
            return automationStats;
        }

        /// <summary>
        /// Per host server stats as CSV text
        /// </summary>
        public string GetServerStatsPerHostCSV()
        {
            IEnumerable<AutomationHostStats> automationStats = GetServerStatsPerHost();
            StringBuilder builder = new StringBuilder();
            foreach (AutomationHostStats stat in automationStats)
            {
                // Each host block is its host name, then a header row, then one row per day. A
                // blank line ends each block.
                builder.Append(stat.HostName);
                builder.AppendLine(",");
                builder.Append("Date");
                builder.Append(',');
                builder.Append("Created Jobs");
                builder.Append(',');
                builder.Append("Completed Jobs");
                builder.Append(',');
                builder.Append("Pending Jobs");
                builder.Append(',');
                builder.Append("Assigned Jobs");
                builder.Append(',');
                builder.Append("Errored Jobs");
                builder.Append(',');
                builder.Append("Skipped Jobs");
                builder.Append(',');
                builder.Append("Skipped Consumed Jobs");
                builder.Append(',');
                builder.Append("Aborted Jobs");
                builder.Append(',');
                builder.Append("ClientErrored Jobs");
                builder.Append(',');
                builder.Append("Average Processing Time (secs)");
                builder.Append(',');
                builder.AppendLine("Average Lag Time (secs)");

                foreach (AutomationDailyStats dailyStat in stat.DailyStats)
                {
                    // The date is written with the current culture's default DateTime formatting.
                    builder.Append(dailyStat.Date);
                    builder.Append(',');
                    builder.Append(dailyStat.CreatedJobs);
                    builder.Append(',');
                    builder.Append(dailyStat.CompletedJobs);
                    builder.Append(',');
                    builder.Append(dailyStat.PendingJobs);
                    builder.Append(',');
                    builder.Append(dailyStat.AssignedJobs);
                    builder.Append(',');
                    builder.Append(dailyStat.ErroredJobs);
                    builder.Append(',');
                    builder.Append(dailyStat.SkippedJobs);
                    builder.Append(',');
                    builder.Append(dailyStat.SkippedConsumedJobs);
                    builder.Append(',');
                    builder.Append(dailyStat.AbortedJobs);
                    builder.Append(',');
                    builder.Append(dailyStat.ClientErroredJobs);
                    builder.Append(',');
                    // The totals come only from completed jobs but are divided by created jobs.
                    // For example, 4 created and 2 completed with 30000 ms in total gives 30000 /
                    // 4 / 1000 = 7.5. Padded days have zero created jobs and print 0 rather than
                    // NaN.
                    builder.Append((dailyStat.CreatedJobs > 0) ? (dailyStat.TotalProcessingTime / dailyStat.CreatedJobs) / 1000 : 0);
                    builder.Append(',');
                    builder.Append((dailyStat.CreatedJobs > 0) ? (dailyStat.TotalLagTime / dailyStat.CreatedJobs) / 1000 : 0);
                    builder.AppendLine();
                }
                builder.AppendLine();
            }

            return builder.ToString();
        }
        #endregion // Controller Methods

        #region Group Hierarchy Methods

        /// <summary>
        /// Build a group hierarchy based upon the job type
        /// </summary>
        private string ConstructGroupKey(IJob job)
        {            
            // Joins the hierarchy parts, so a two-part hierarchy "Main" and "Safe" becomes "Main |
            // Safe".
            return String.Join(" | ", GetGroupHierarchy(job));
        }

        /// <summary>
        /// Return the group key array based upon the job type
        /// </summary>
        private string[] GetGroupHierarchy(IJob job)
        {
            // The first matching type check decides the key, so a job matching several checks gets
            // the earliest branch's fields.
            if (job is CodeBuilder2Job)
            {
                return new string[]{((CodeBuilder2Job)job).SolutionFilename, ((CodeBuilder2Job)job).Platform,
                                ((CodeBuilder2Job)job).BuildConfig};
            }
            else if (job is IntegratorJob)
            {
                // client spec Options view only ie. /alias/branch_spec.xml
                return new string[] {((IntegratorJob)job).Integration.BranchSpec,
                                ((IntegratorJob)job).Integration.P4ResolveOptions };
            }
            else if (job is ScriptBuilderJob)
            {
                return new string[] {((ScriptBuilderJob)job).ScriptProjectFilename
                                        , ((ScriptBuilderJob)job).BuildConfig};
            }
            else if (job is BaseSmokeTestJob)
            {
                // Platform and BuildConfig are turned into text with their default ToString.
                return new string[] { ((BaseSmokeTestJob) job).FriendlyName
                                        , ((BaseSmokeTestJob) job).Platform.ToString()
                                        , ((BaseSmokeTestJob) job).BuildConfig.ToString() };
            }
            else if (job is CommandRunnerJob)
            {
                // BranchName is read through the Job base type.
                return new string[] { ((CommandRunnerJob)job).CommandName, ((Job)((CommandRunnerJob)job)).BranchName };
            }
            else
            {
                // Any other job type is keyed by its processing host alone. The cast throws
                // InvalidCastException for an IJob that is not a Job.
                return new string[] { ((Job)job).ProcessingHost };
            }
        }

        /// <summary>
        /// Render the branch spec details of an integration as an HTML table
        /// </summary>
        private string GetBranchSpecInfo(Integration integration)
        {
            // The table is rendered to an HTML string that GetAllJobsGrouped stores as a column
            // value, so it also ends up in the saved JSON.
            HtmlTable table = new HtmlTable();
            table.Attributes.Add("class", "monospace");

            HtmlTableRow tr = new HtmlTableRow();
            HtmlTableCell th = new HtmlTableCell("th");
            th.InnerText = "Branch Spec Information";
            th.ColSpan = 2;
            th.Attributes.Add("class", "title");
            tr.Cells.Add(th);
            table.Rows.Add(tr);

            try
            {
                // Opens a new source-control connection on each call, disposed by the using block.
                using (P4 p4 = ToolsPortal.Classes.WebUtils.Config.Project.SCMConnect())
                {
                    // Asks for the branch spec form ("branch -o"). If no record comes back, the
                    // field reads below throw, and the catch renders that exception in the error
                    // row.
                    P4API.P4Record branchSpecResult = p4.Run("branch", new String[] {"-o", integration.BranchSpec }).Records.FirstOrDefault();

                    tr = new HtmlTableRow();
                    HtmlTableCell ownerLabel = new HtmlTableCell();
                    ownerLabel.InnerText = "Owner: ";
                    tr.Cells.Add(ownerLabel);

                    HtmlTableCell ownerVal = new HtmlTableCell();
                    // The spec's Options are shown in parentheses after the owner.
                    ownerVal.InnerText = branchSpecResult.Fields["Owner"] + " (" + branchSpecResult.Fields["Options"] + ")";
                    tr.Cells.Add(ownerVal);
                    table.Rows.Add(tr);

                    tr = new HtmlTableRow();
                    HtmlTableCell desLabel = new HtmlTableCell();
                    desLabel.InnerText = "Description: ";
                    tr.Cells.Add(desLabel);

                    HtmlTableCell desVal = new HtmlTableCell();
                    desVal.InnerText = branchSpecResult.Fields["Description"];
                    tr.Cells.Add(desVal);
                    table.Rows.Add(tr);

                    tr = new HtmlTableRow();
                    HtmlTableCell viewLabel = new HtmlTableCell();
                    viewLabel.InnerText = "View: ";
                    tr.Cells.Add(viewLabel);

                    HtmlTableCell viewVal = new HtmlTableCell();
                    foreach (String viewLine in branchSpecResult.ArrayFields["View"])
                    {
                        // View lines are joined with newlines inside one cell. Setting InnerText
                        // HTML-encodes the text.
                        viewVal.InnerText += viewLine + "\n";
                    }
                    tr.Cells.Add(viewVal);
                    table.Rows.Add(tr);
                }
            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the table, and the error row is appended
                // after them.
                tr = new HtmlTableRow();
                HtmlTableCell errorLabel = new HtmlTableCell();
                errorLabel.InnerText = "Error: ";
                tr.Cells.Add(errorLabel);

                HtmlTableCell errorVal = new HtmlTableCell();
                errorVal.InnerText = "Failed to connect to P4.\n" + ex.Message;
                tr.Cells.Add(errorVal);
                table.Rows.Add(tr);
            }

            StringWriter writer = new StringWriter();
            // Rendering produces the markup for the table and its rows as a string.
            table.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }
        #endregion // Group Hierarchy Methods
    }
    #endregion // Automation Wrapper Class

    #region Automation Types

    /// <summary>
    /// Daily stats holder for a given host
    /// </summary>
    public class AutomationDailyStats
    {
        /// <summary>
        /// The UTC instant of the day this row covers, as produced in GetServerStatsPerHost.
        /// </summary>
        public DateTime Date { get; private set; }
        public int CreatedJobs { get; set; }
        public int CompletedJobs { get; set; }
        public int PendingJobs { get; set; }
        public int AssignedJobs { get; set; }
        public int ErroredJobs { get; set; }
        public int SkippedJobs { get; set; }
        public int SkippedConsumedJobs { get; set; }
        public int AbortedJobs { get; set; }
        public int ClientErroredJobs { get; set; }
        /// <summary>
        /// The sum of processing milliseconds, taken only from jobs counted as completed.
        /// </summary>
        public double TotalProcessingTime { get; set; }
        /// <summary>
        /// The sum of creation-to-completion milliseconds, taken only from jobs counted as
        /// completed.
        /// </summary>
        public double TotalLagTime { get; set; }

        public AutomationDailyStats(DateTime date)
        {
            this.Date = date;
            this.CreatedJobs = 0;
            this.CompletedJobs = 0;
            this.PendingJobs = 0;
            this.AssignedJobs = 0;
            this.ErroredJobs = 0;
            this.SkippedJobs = 0;
            this.SkippedConsumedJobs = 0;
            this.AbortedJobs = 0;
            this.ClientErroredJobs = 0;
            this.TotalProcessingTime = 0;
            this.TotalLagTime = 0;
        }
    }

    /// <summary>
    /// Automation host stats, has a list of daily stats for a given hostname
    /// </summary>
    public class AutomationHostStats
    {
        public string HostName { get; private set; }
        /// <summary>
        /// One row per day, oldest first, with zero rows for days the host had no jobs.
        /// </summary>
        public IEnumerable<AutomationDailyStats> DailyStats { get; private set; }
       
        public AutomationHostStats(string hostName, IEnumerable<AutomationDailyStats> dailyStats)
        {
            this.HostName = hostName;
            this.DailyStats = dailyStats;
        }
    }

    /// <summary>
    /// Automation Data in grouping based upon Job type
    /// </summary>
    public class AutomationGroupedJobs
    {
        /// <summary>
        /// Multi-trigger jobs keyed by job ID text, used to decide which consumed jobs appear in
        /// the grid.
        /// </summary>
        public IDictionary<string, SimplifiedJobModel> ConsumerJobs { get; set; }
        /// <summary>
        /// Column key mapped to an empty string, or to a branch spec HTML table for integrator
        /// columns.
        /// </summary>
        public IDictionary<string, string> ColumnGroups { get; set; }
        /// <summary>
        /// Ordered newest trigger first when built by GetAllJobsGrouped.
        /// </summary>
        public IEnumerable<AutomationTriggerGroupedJobs> TriggerGroups { get; set; }    
        /// <summary>
        /// One result per job ID text, holding the first result seen.
        /// </summary>
        public IDictionary<string, JobResult> JobResults { get; set; }  
        /// <summary>
        /// When the view was generated
        /// </summary>
        public DateTime GeneratedAt { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AutomationGroupedJobs()
        {
            this.ColumnGroups = new Dictionary<string, string>();
            // A deserialized instance has this value overwritten by the stored one whenever the
            // JSON includes it.
            this.GeneratedAt = DateTime.UtcNow;
        }
    }
    #endregion

    #region Pseudo Project Configuration
    /// <summary>
    /// Lightweight pseudo project configuration
    /// </summary>
    public class PseudoProjectConfig
    {
        #region Properties
        /// <summary>
        /// Branch Path
        /// </summary>
        public String Path
        {
            get;
            private set;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Load config from file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static IEnumerable<PseudoProjectConfig> Load(String filename)
        {
            // The file is loaded at once, but Select is deferred, so each enumeration builds new
            // config objects from the direct "Project" children of the root.
            return System.Xml.Linq.XDocument.Load(filename).Root.
                Elements("Project").Select(xmlElem => Load(xmlElem));

        }

        /// <summary>
        /// Load config from XElement
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <returns></returns>
        public static PseudoProjectConfig Load(System.Xml.Linq.XElement xmlElem)
        {
            // A Project element without a Path child throws NullReferenceException here.
            return new PseudoProjectConfig
            {
                Path = xmlElem.Element("Path").Value
            };
        }
        #endregion
    }
    #endregion // Pseudo Project Configuration
    #region Simple Job Model
    /// <summary>
    /// Lightweight job model
    /// </summary>
    public class SimplifiedJobModel
    {
        public Guid ID { get; set; }

        /// <summary>
        /// Copied from the job as is. GetAllJobsGrouped compares this ID's text with ConsumerJobs
        /// keys.
        /// </summary>
        public Guid ConsumedByJobID { get; set; }

        public JobState State { get; set; }

        public Integration Integration { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SimplifiedJobModel()
        {
        }

        /// <summary>
        /// Full Constructor
        /// </summary>
        public SimplifiedJobModel(IJob jobModel)
        {
            this.ID = jobModel.ID;
            this.ConsumedByJobID = jobModel.ConsumedByJobID;
            this.State = jobModel.State;
            // Only integrator jobs carry an Integration, and it is null for every other job type.
            this.Integration =  jobModel is IntegratorJob ? ((IntegratorJob)jobModel).Integration : null;
        }
    }
    #endregion // Simple Job Model

    #region Simple Job Trigger Model
    /// <summary>
    /// Lightweight job model with its trigger
    /// </summary>
    public class SimplifiedJobTriggerModel : SimplifiedJobModel
    {
        public SimplifiedTriggerModel Trigger { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SimplifiedJobTriggerModel()
        {
        }

        /// <summary>
        /// Full Constructor
        /// </summary>
        public SimplifiedJobTriggerModel(IJob jobModel)
            : base(jobModel)
        {
            // The job's trigger must be non-null. GetAllJobsGrouped builds this model only after
            // checking that.
            Trigger = new SimplifiedTriggerModel(jobModel.Trigger);
        }
    }
    #endregion // Simple Job Trigger Model
    #region Simple Trigger Model
    /// <summary>
    /// Lightweight trigger model
    /// </summary>
    public class SimplifiedTriggerModel
    {
        public Guid TriggerId { get; set; }

        public DateTime TriggeredAt { get; set; }

        public uint Changelist { get; set; }

        public string Description { get; set; }

        public string Username { get; set; }

        public string[] Files { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>       
        public SimplifiedTriggerModel()
        {
        }

        /// <summary>
        /// Full Constructor
        /// </summary>       
        public SimplifiedTriggerModel(ITrigger trigger)
        {
            TriggerId = trigger.TriggerId;
            TriggeredAt = trigger.TriggeredAt;

            // Only the first description and the first username are kept. First throws if the
            // trigger returns an empty sequence.
            if (trigger is IChangelistTrigger || trigger is IUserRequestTrigger)
            {
                Description = trigger.Descriptions().First();
            }
            if (trigger is IChangelistTrigger || trigger is IUserRequestTrigger)
            {
                Username = trigger.Usernames().First();
            }
            // Changelist and Files stay at their defaults, 0 and null, for any other kind of
            // trigger. Files is read through the FilesTrigger type.
            if (trigger is ChangelistTrigger)
            {
                Changelist = ((ChangelistTrigger)trigger).Changelist;
                Files = ((FilesTrigger)(ChangelistTrigger)trigger).Files.ToArray();                
            }
        }
    }
    #endregion // Simple Trigger Model
}
