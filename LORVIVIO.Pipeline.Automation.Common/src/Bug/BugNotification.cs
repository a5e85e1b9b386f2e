/*
 * Turns a job's failure into bug tracker entries. Create first decides whether the job failed,
 * from its state or from any unsuccessful result, and keeps only the recipients whose rule
 * includes OnErrors. Only then does it fetch the configured project and build one bug per
 * recipient, resolving the owner, QA and reviewer names to project user ids through UserId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;

namespace LORVIVIO.Pipeline.Automation.Common.Bug
{
    /// <summary>
    /// Files bugs about a job.
    /// </summary>
    public interface IBugNotification
    {
        /// <summary>
        /// File a bug for each recipient whose rule the job's outcome meets; returns the new bug ids.
        /// </summary>
        IEnumerable<UInt32> Create(IEnumerable<IBugRecipient> recipients);
    } // IBugNotification

    /// <summary>
    /// Files bugs about a failed job in the bug tracker's project.
    /// </summary>
    public class BugNotification : IBugNotification
    {
        private readonly ILog m_Log;
        private readonly IJob m_Job;
        private readonly IEnumerable<IJobResult> m_JobResults;
        private readonly Uri m_WorkerUri;
        private readonly String m_LogFilename;
        private readonly BugstarConnection m_Connection;
        private readonly IBugstarConfig m_BugstarConfig;

        public BugNotification(ILog log, IJob job, IEnumerable<IJobResult> jobResults, Uri workerUri, Guid workerGuid,
            String logFilename, CommandOptions options, BugstarConnection connection, IBugstarConfig bugstarConfig)
        {
            m_Log = log;
            m_Job = job;
            // A null result list is treated as empty, so then only the job state can mark a
            // failure.
            m_JobResults = jobResults ?? Enumerable.Empty<IJobResult>();
            m_WorkerUri = workerUri;
            m_LogFilename = logFilename;
            m_Connection = connection;
            m_BugstarConfig = bugstarConfig;
        }

        public IEnumerable<UInt32> Create(IEnumerable<IBugRecipient> recipients)
        {
            List<UInt32> bugIds = new List<UInt32>();
            bool failed = (m_Job.State == JobState.Errors || m_JobResults.Any(r => !r.Succeeded));
            // When the job did not fail, no recipient is due whatever its rule, and the method
            // returns before any project lookup.
            IBugRecipient[] due = recipients.Where(r => failed && r.Rule.HasFlag(BugRule.OnErrors)).ToArray();
            if (!due.Any())
                return (bugIds);

            // The project is fetched once and shared by every bug built below.
            Project project = Project.GetProjectById(m_Connection, m_BugstarConfig.ProjectId);
            foreach (IBugRecipient recipient in due)
            {
                BugBuilder builder = new BugBuilder(project);
                // The summary names the job's role, id and processing host.
                builder.Summary = String.Format("[Automation] {0} {1} failed on {2}", m_Job.Role, m_Job.ID, m_Job.ProcessingHost);
                StringBuilder description = new StringBuilder();
                description.AppendLine(String.Format("Worker: {0}", m_WorkerUri));
                description.AppendLine(String.Format("Log: {0}", m_LogFilename));
                // Adds one line per changelist the trigger carries, after the worker and log
                // lines.
                foreach (uint cl in TriggerHelper.ChangelistNumbers(m_Job.Trigger))
                    description.AppendLine(String.Format("Changelist: {0}", cl));
                builder.Description = description.ToString();
                builder.DeveloperId = UserId(project, recipient.Owner);
                builder.TesterId = UserId(project, recipient.Qa);
                builder.ReviewerId = UserId(project, recipient.Reviewer);
                // An empty tag adds no tag.
                if (!String.IsNullOrEmpty(recipient.Tag))
                    builder.Tags.Add(recipient.Tag);
                BugCategory category;
                // The class is matched to a BugCategory name ignoring case; an unknown or empty
                // class leaves the builder's category unchanged.
                if (Enum.TryParse(recipient.Class, true, out category))
                    builder.Category = category;
                LORVIVIO.Interop.Bugstar.Bug bug = builder.ToBug(m_Connection);
                // A null bug is not counted, so the returned ids can be fewer than the due
                // recipients.
                if (null != bug)
                    bugIds.Add(bug.Id);
            }
            return (bugIds);
        }

        /// <summary>
        /// Returns 0 for an empty name or for a name with no matching project user. Names are
        /// compared ignoring case, and the first match wins.
        /// </summary>
        private static uint UserId(Project project, String userName)
        {
            if (String.IsNullOrEmpty(userName))
                return (0);
            User user = project.Users.FirstOrDefault(u => String.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
            return ((null != user) ? user.Id : 0);
        }
    } // BugNotification
} // LORVIVIO.Pipeline.Automation.Common.Bug namespace
