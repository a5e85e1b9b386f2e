using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.UniversalLog.Util;
using LORVIVIO.Base.Extensions;
using System.Threading;
using LORVIVIO.Configuration.Automation;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// This smoke test type will monitor the output of the game, read the log file, and overwrite files in
    /// perforce if the log reports a success. Failures will be reported to tools.
    /// </summary>
    internal class SmokeTestAnalyzerMonitorOutput : ISmokeTestAnalyzer
    {
        #region Constructor(s)

        /// <summary>
        /// The job passed in must be a SmokeTesMonitorOutputLJob, or the cast throws.
        /// </summary>
        public SmokeTestAnalyzerMonitorOutput(
            IDictionary<String, Object> parameters, IBranch branch, BaseSmokeTestJob job, IUniversalLog log, 
            ILogTarget logFile, CommandOptions options)
            : base(parameters, branch, job, log, logFile, options)
        {
            /// Cast to our known type of job..
            Job = (SmokeTesMonitorOutputLJob)job;
            TestHasFinished = false;
        }

        #endregion // Construtor(s)

        #region Properties and Associated Member Data

        private SmokeTesMonitorOutputLJob Job;
        private Boolean TestHasFinished;
        private Boolean TestSucceeded;
        #endregion // Properties and Associated Member Data

        #region Public Methods

        /// <summary>
        /// Override RunAnlaysis to provide our unique MonitorOutput smoketest output.
        /// This syncs the build and the output files, runs the game and waits for the targets
        /// to finish, then updates the output files in perforce.
        /// </summary>
        /// <returns></returns>
        public override Boolean RunAnalysis()
        {
            // The order matters. The changelist is created first so the output files can be opened
            // for edit in it before the game runs and rewrites them. The changelist is then
            // submitted or discarded after shutdown.
            using (P4 p4 = Options.Project.SCMConnect())
            {
                P4PendingChangelist plCL = p4.CreatePendingChangelist(String.Format("Updating IPL from SmokeTest. Job based on CL: {0}. GUID: {1}",Job.Changelist.ToString(),Job.ID.ToString()));

                // Prepare the perforce build directory
                SyncBuildExecutables(p4); 

                if (false == SyncEditFilesToOutput(p4, plCL.Number.ToString()))
                {
                    Log.ErrorCtx(LOG_CTX, "Errors occurred during the sync of Output files. The SmokeTest will be skipped");
                    return false;
                }

                RunTheGame();

                /// Assign methods to run when our current running target has completed.
                foreach (SmoketestTargetObserver observer in TargetObservers)
                {
                    observer.OnRunFinished += OnRunFinished;
                }

                // Only OnRunFinished sets this flag, so the loop has no timeout. It waits as long
                // as no observer reports a finished run, and the first observer to finish ends it.
                while (!TestHasFinished)
                {
                    // This will iterate through the observers and monitor their state using the LogMonitor.
                    // This will also fire off OnRunFinished.
                    foreach (SmoketestTargetObserver observer in TargetObservers)
                    {
                        observer.Tick();
                    }
                    // Observers are polled every 10 seconds.
                    Thread.Sleep(10000);
                }

                ShutdownTheGame();

                // The result comes from the changelist outcome alone. A failed run whose files are
                // reverted still returns true.
                return UpdateOutputFiles(p4,plCL.Number.ToString());
            }
        }

        /// <summary>
        /// A failed run reverts the opened files and deletes the changelist. A successful run
        /// reverts unchanged files and submits the rest.
        /// </summary>
        protected Boolean UpdateOutputFiles(P4 p4, String pendingCLNumber)
        {
            Log.MessageCtx(LOG_CTX, "Monitoring run has finished. Handling updating files in perforce.");
            if (false==TestSucceeded)
            {
                // If the test did not succeed then delete the pending changelist and revert files.
                Log.MessageCtx(LOG_CTX, "Because the test errored, revert all updating files and deleting CL.");
                p4.Run("revert", new[] {"-c", pendingCLNumber });
                p4.Run("change", new[] { "-d", pendingCLNumber });
            }
            else
            {
                // Revert any unchanged files
                p4.Run("revert", new[] { "-a", "-c", pendingCLNumber });

                // Submit the pending changelist
                P4RecordSet plRecPL = p4.Run("submit", new[] { "-c", pendingCLNumber });
                // Note: If any errors occured, the results are contained in plRecPL
                if (plRecPL.HasErrors())
                {
                    // if the change is empty, delete the changelist
                    plRecPL = p4.Run("change", new[] { "-d", pendingCLNumber });
                    // A failed submit is treated as an empty changelist when the changelist can
                    // then be deleted. The delete fails only if files are still open in it.
                    if (plRecPL.HasErrors())
                    {
                        Log.ErrorCtx(LOG_CTX, "Errors ocurred during p4 submit command: -c {0}", pendingCLNumber);
                        return false;
                    }
                    else
                    {
                        // Reached when submit failed but the changelist was deleted, which is
                        // taken to mean nothing changed.
                        Log.MessageCtx(LOG_CTX, "No changes to the files to upload were made. No update will be submitted");
                    }
                }
            }
            return true;
        }

        protected Boolean SyncEditFilesToOutput(P4 p4, String pendingCLNum)
        {
            if (Job.FilesToUpdate.Any())
            {
                String filestoEdit = "";
                List<String> editPaths = new List<String>();
                foreach (String file in Job.FilesToUpdate)
                {
                    // Each path is passed to p4 as its own argument. The joined string with
                    // spaces between is kept for logging only.
                    // Forward slashes become backslashes for local Windows paths.
                    String editPath = Options.Branch.Environment.Subst(file).Replace("/", "\\");
                    editPaths.Add(editPath);
                    filestoEdit += editPath + " ";
                }
                filestoEdit = filestoEdit.Trim();
                p4.Run("sync", editPaths.ToArray());
                P4RecordSet plRecE = p4.Run("edit", new[] {"-c",pendingCLNum }.Concat(editPaths).ToArray());
                if (plRecE.HasErrors())
                {
                    Log.ErrorCtx(LOG_CTX, "Errors ocurred during p4 edit command: -c {0} {1}", pendingCLNum, filestoEdit);
                    return false;
                }
            }
            return true;
        }

        protected void SyncBuildExecutables(P4 p4)
        {
            // Syncs the whole build tree to the job's label. For example, X:\build and label L
            // give "X:\build\...@L".
            string buildExeCL = String.Format(@"{0}\...@{1}", this.Branch.Build, Job.LabelName);
            Log.MessageCtx(LOG_CTX, "Syncing {0}", buildExeCL);
            p4.Run("sync", new[] { buildExeCL });
        }

        /// <summary>
        /// When the running target has finished.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="target"></param>
        private void OnRunFinished(LogMonitor log, ISmoketestTarget target)
        {
            // A null result from the monitor counts as failure.
            TestSucceeded = null == log.HasSucceeded ? false : log.HasSucceeded.Value;
            SaveOutputFromRun(log, target);
            SendMail(log, target);
            TestHasFinished = true;
        }

        protected void SendMail(LogMonitor log, ISmoketestTarget target)
        {

            StringBuilder MessageBuilder = new StringBuilder();
            MessageBuilder.Append(String.Format("This test was completed by finding a {0} message.\n\n", (TestSucceeded ? "SUCCESS" : "FAILURE")));
            if (log.HasFatalMessage)
            {
                MessageBuilder.Append("========================Fatal Message========================\n");
                MessageBuilder.Append("\n");
                // This appends the Boolean flag itself ("True"), not the message text.
                MessageBuilder.Append(log.HasFatalMessage);
                MessageBuilder.Append("\n");
            }

            MessageBuilder.Append("========================All Logged Messages=======================\n");
            MessageBuilder.Append("\n");
            foreach (var message in log.Messages)
            {
                MessageBuilder.AppendFormat("{0} - {1}", message.Severity, message.Message);
            }

            // Priority is crash first, then fatal, then hang when any messages were logged. A run
            // with no messages reports "Complete".
            String cause = "Complete";
            if (log.HasCrash)
                cause = "CRASH";
            else if (log.HasFatalMessage)
                cause = "FATAL";
            else if (log.Messages.Count > 0)
                cause = "HANG";

            String[] attachments = new String[0];

            String subject = String.Format("[{5} SmokeTest] {0} {1} CL{2} Failure: {3} Error Count: {4}", Branch.Project.Name, LORVIVIO.Platform.PlatformUtils.PlatformToRagebuilderPlatform(this.Platform), CurrentJob.Changelist, cause, log.Messages.Count,Job.FriendlyName);
            Email.SendEmail(this.Branch.Project.Config, this.MailRecipients.ToArray(), subject, MessageBuilder.ToString(), attachments);


            Log.MessageCtx(LOG_CTX, "Mailing failure results...");
        }

        #endregion //Public Methods
    }
}
