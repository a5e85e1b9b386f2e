/*
 * Runs a multiplayer smoke test. RunAnalysis syncs Perforce to the job's changelist (or head) and
 * launches the game through the base class. WatchForCrashes then polls the target observers for
 * GameRunTimeMS and decides the result. The OnRunFinished handlers, hooked after launch, save the
 * run output and mail a report that SendMail builds from that run's LogMonitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.UniversalLog.Util;
using System.Threading;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Configuration.Automation;
namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// This smoke test will actually start and run a game, with funcionality for detecting common crashes
    /// and failures. Email reports will be sent when a run finishes.
    /// </summary>
    internal class SmokeTestAnalyzerMP : ISmokeTestAnalyzer
    {
        #region Constructor(s)

        public SmokeTestAnalyzerMP(
            IDictionary<String, Object> parameters, IBranch branch, BaseSmokeTestJob job, IUniversalLog log, ILogTarget logFile,
            CommandOptions options)
            : base(parameters, branch, job, log, logFile, options)
        {
        }

        #endregion // Construtor(s)

        #region Public Methods

        /// <summary>
        /// Overriden RunAnalysis method to sync to the current label and run the game
        /// </summary>
        /// <returns></returns>
        public override Boolean RunAnalysis()
        {
            // Pins the sync to the job's changelist, so changelist 12345 gives "@12345".
            String label = String.Format("@{0}", CurrentJob.Changelist.ToString());

            // The match is case-sensitive. Any current label containing "latest" syncs head
            // revisions instead of the changelist.
            if (P4CurrentLabel.Contains("latest"))
            {
                label = String.Format("#head");
            }
            SyncP4(label, true);
            RunTheGame();

            // Handlers are attached after RunTheGame, so they are in place before the first Tick
            // in WatchForCrashes.
            foreach (SmoketestTargetObserver observer in TargetObservers)
            {
                observer.OnRunFinished += OnRunFinished;
            }
            String outCrashMsg;

            bool succeeded = WatchForCrashes(out outCrashMsg);

            // The result of WatchForCrashes decides the job outcome.
            return succeeded;
        }

        /// <summary>
        /// Saves the output of the target whose run ended before mailing its report.
        /// </summary>
        private void OnRunFinished(LogMonitor log, ISmoketestTarget target)
        {
            SaveOutputFromRun(log, target);
            SendMail(log, target);
        }

        /// <summary>
        /// Polls once a second until GameRunTimeMS has passed. When CurrentJob.RebootOnFailure is
        /// set, a target that is no longer running the game is relaunched. Returns false if any
        /// target stopped running the game.
        /// </summary>
        protected virtual Boolean WatchForCrashes(out String outCrashMsg)
        {
            // Starts true and is only ever cleared. One failed check on any target in any second
            // fails the whole run, even if a relaunch recovers it.
            Boolean succeeded = true;
            Int32 runTime = 0;
            outCrashMsg = "Not set";

            // With a GameRunTimeMS of 2500, the loop runs at runTime 0, 1000 and 2000, giving
            // three checks per target. Zero or a negative value means no checks and success.
            while (runTime < GameRunTimeMS)
            {
                foreach (var observer in TargetObservers)
                {

                    observer.Tick();
                    if (false == observer.IsTargetRunningGame())
                    {
                        succeeded = false;
                        outCrashMsg = "Target stopped running the game.";
                        // Relaunching does not undo the failure; it only lets later polls keep
                        // watching the target.
                        if (CurrentJob.RebootOnFailure)
                        {
                            observer.Target.Relaunch();
                        }
                    }
                }

                // Each pass counts as exactly one second, so time spent in Tick is not counted and
                // the real run lasts longer than GameRunTimeMS.
                Thread.Sleep(1000);
                runTime += 1000;
            }

            return succeeded;
        }

        protected void SendMail(LogMonitor log, ISmoketestTarget target)
        {
            StringBuilder MessageBuilder = new StringBuilder();

            if (log.HasFatalMessage)
            {
                MessageBuilder.Append("========================Fatal Message========================\n");
                MessageBuilder.Append("\n");
                MessageBuilder.Append(log.HasFatalMessage);
                MessageBuilder.Append("\n");
            }

            MessageBuilder.Append("========================All Logged Messages=======================\n");
            MessageBuilder.Append("\n");
            foreach (var message in log.Messages)
            {
                MessageBuilder.AppendFormat("{0} - {1}", message.Severity, message.Message);
            }

            // Chosen in priority order: crash, then fatal, then any logged message (HANG),
            // otherwise Complete. A log with two messages and no crash or fatal gives "HANG" and
            // Error Count 2.
            String cause = "Complete";
            if (log.HasCrash)
                cause = "CRASH";
            else if (log.HasFatalMessage)
                cause = "FATAL";
            else if (log.Messages.Count > 0)
                cause = "HANG";

            String[] attachments = new String[0];

            String subject = String.Format("[MP Smoketest] {0} {1} CL{2} Failure: {3} Error Count: {4}", Branch.Project.Name, LORVIVIO.Platform.PlatformUtils.PlatformToRagebuilderPlatform(this.Platform), CurrentJob.Changelist, cause, log.Messages.Count);
            Email.SendEmail(this.Branch.Project.Config, this.MailRecipients.ToArray(), subject, MessageBuilder.ToString(), attachments);

            Log.MessageCtx(LOG_CTX, "Mailing failure results...");
        }
        #endregion //Public Methods
    }
}
