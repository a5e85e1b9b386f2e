/*
 * Builds the subject and plain-text body of a job-status email entirely in its constructor,
 * leaving sending to the inherited Send. The body gives the job id and state, worker, processing
 * host and time, and the changelists and files of its trigger. It then adds one line per result,
 * any bug ids and at most maxHistory previous job ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;

namespace LORVIVIO.Pipeline.Automation.Common.Notifications
{
    /// <summary>
    /// Email about a job: its state, worker, trigger, results, bugs filed and the previous jobs of the same run.
    /// </summary>
    public class JobPostNotification : EmailNotification
    {
        public JobPostNotification(IJob job, IEnumerable<IJob> previousJobs, IEnumerable<IJobResult> jobResults, ILog log,
            Uri workerUri, Guid workerGuid, CommandOptions options, IEnumerable<UInt32> bugIds = null,
            bool summarise = false, int maxHistory = 20, String branchName = null, String name = null)
            : base(log, options)
        {
            // Given name and branchName override the job's class name and branch. For example,
            // role R, class CodeBuilderJob, branch "dev" and state S give "[R] CodeBuilderJob dev:
            // S".
            this.Subject = String.Format("[{0}] {1} {2}: {3}", job.Role, name ?? job.GetType().Name, branchName ?? job.BranchName, job.State);
            StringBuilder body = new StringBuilder();
            body.AppendLine(String.Format("Job: {0}", job.ID));
            body.AppendLine(String.Format("State: {0}", job.State));
            body.AppendLine(String.Format("Worker: {0} ({1})", workerUri, workerGuid));
            body.AppendLine(String.Format("Processing host: {0}, time: {1}", job.ProcessingHost, job.ProcessingTime));
            // TriggerHelper recurses through multi-triggers, so a combined trigger lists every
            // distinct changelist it contains. When there are none, the line is left out.
            IEnumerable<uint> changelists = TriggerHelper.ChangelistNumbers(job.Trigger);
            if (changelists.Any())
                body.AppendLine(String.Format("Changelists: {0}", String.Join(", ", changelists)));
            foreach (String file in TriggerHelper.TriggeringFiles(job.Trigger))
                body.AppendLine(String.Format("  {0}", file));
            foreach (IJobResult result in jobResults ?? Enumerable.Empty<IJobResult>())
                body.AppendLine(String.Format("Result: {0}", result.Succeeded ? "succeeded" : "failed"));
            if (null != bugIds && bugIds.Any())
                body.AppendLine(String.Format("Bugs: {0}", String.Join(", ", bugIds)));
            // Only the first maxHistory jobs in the given order are listed, so a maxHistory of 3
            // with five previous jobs lists three ids. Zero or a negative value lists none and
            // drops the line.
            IJob[] history = (previousJobs ?? Enumerable.Empty<IJob>()).Take(maxHistory).ToArray();
            if (history.Any())
                body.AppendLine(String.Format("Previous jobs in this state: {0}", String.Join(", ", history.Select(j => j.ID))));
            this.Body = body.ToString();
        }
    } // JobPostNotification
} // LORVIVIO.Pipeline.Automation.Common.Notifications namespace
