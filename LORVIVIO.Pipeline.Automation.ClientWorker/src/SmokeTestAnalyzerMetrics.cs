/*
 * Runs the game on the target machines and waits for a metric monitor to report complete
 * performance results, escalating through recovery steps when a run fails. RunAnalysis loops over
 * numbered steps: baseline and data sync, a plain restart, a sync to the latest data, a shader
 * rebuild, and finally a failure step. Each step but the last prepares the machines, launches the
 * game and calls WaitForMetricsOrCrash. That method polls every observer once per second through
 * TickEachObserver, first for the game's run time and then while searching for metrics. A crash or
 * incomplete metrics advances the step. Reaching the failure step sends a mail built from the
 * observers' last crash messages and ends the loop unsuccessfully.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Platform;
using LORVIVIO.UniversalLog.Util;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    class SmokeTestAnalyzerMetrics : ISmokeTestAnalyzer
    {
        #region Properties
        /// <summary>
        /// Set by steps 0 and 2 of RunAnalysis and read by SendFailMail's attempt list. Step 0
        /// always stores an "@"-prefixed value; step 2 may store a bare changelist number.
        /// </summary>
        public string DataCL;
        #endregion

        #region Constructor(s)
        public SmokeTestAnalyzerMetrics(IDictionary<string,object> parameters,
                                        IBranch branch,
                                        BaseSmokeTestJob job,
                                        IUniversalLog log,
                                        ILogTarget logFile,
                                        CommandOptions options) :
            base(parameters, branch, job, log, logFile, options)
        {
        }
        #endregion

        #region Controller Methods
        /// <summary>
        /// Main function to run the game on the target machines.
        /// </summary>
        public override bool RunAnalysis()
        {
            // Built once and kept across every retry step, so its allocated results carry over
            // between attempts.
            MetricMonitor metrics = new MetricMonitor(Options, Parameters, Platform, CurrentJob.ExePath, Log, Branch, MailRecipients, Targets);
            metrics.AllocatePerfMetrics();

            // Run each location only once, unless we need to retry the suite.  Then we push on until we get something successful
            int currTest = 0;
            // success ends the loop after a complete run; retry is set only by step 4 and ends the
            // loop without running the game again.
            bool success = false;
            bool retry = false;
            string gameCrashMsg = "";
            do
            {
                // currTest only advances after a crash or incomplete metrics, so the steps run in
                // order 0, 1, 2, 3, then 4.
                switch (currTest)
                {
                    case (0):
                        // The baseline is taken before the machines are cleaned up and the game
                        // shut down.
                        metrics.DetermineBaseline();
                        CleanupObservers();
                        CleanupTargets();
                        ShutdownTheGame();
                        
                        // Now use CurrentLabel to define what the CL for the data should be
                        string dataCLStr = string.Format("@{0}", P4CurrentLabel);
                        // A label containing "latest" is replaced by the job's own changelist; for
                        // example, changelist 12345 gives "@12345".
                        if (P4CurrentLabel.Contains("latest"))
                        {
                            dataCLStr = string.Format("@{0}", CurrentJob.Changelist.ToString());
                        }
                        DataCL = dataCLStr;
                        SyncP4(dataCLStr, true);
                        break;
                    // Test 1 is automatically a success, we are using it as a reboot/shutdown/restart shotgun application
                    case (1):
                        // No sync or rebuild here; the game is simply restarted on the same data.
                        ShutdownTheGame();
                        CleanupObservers();
                        CleanupTargets();
                        break;
                    // Test 2: sync to the latest data
                    case (2):
                        ShutdownTheGame();
                        CleanupObservers();
                        CleanupTargets();

                        uint P4CurrLabelCL;
                        string srcCLStr = string.Format("@{0}", CurrentJob.Changelist.ToString());
                        // When GetP4LatestCL returns 0, srcCLStr keeps the job's "@"-prefixed
                        // changelist. Otherwise it becomes the bare number, for example "67890".
                        if (P4CurrentLabel.Contains("latest"))
                        {
                            P4CurrLabelCL = GetP4LatestCL();
                            if (P4CurrLabelCL > 0)
                            {
                                srcCLStr = string.Format("{0}", P4CurrLabelCL.ToString());
                            }
                        }
                        DataCL = srcCLStr;
                        SyncP4(srcCLStr, false);
                        break;
                    // Test 3: rebuild the shaders
                    case (3):
                        ShutdownTheGame();
                        CleanupObservers();
                        CleanupTargets();
                        
                        // A failed shader build is only logged as a warning; the game is still
                        // launched with whatever shaders exist.
                        if (!BuildShaders(CurrentJob.Changelist.ToString()))
                        {
                            Log.WarningCtx(LOG_CTX, "Failure: could not build shaders. analysisType:{0} platform:{1} file:{2} cl:{3}.",
                            CurrentJob.AnalysisType, Platform, CurrentJob.ExePath, CurrentJob.Changelist);
                        }
                        break;
                    // Test Failure
                    case (4):
                        Log.ErrorCtx(LOG_CTX, "Failure: SmokeTest cannot run the game. analysisType:{0} platform:{1} file:{2} cl:{3} error:{4}.",
                        CurrentJob.AnalysisType, Platform, CurrentJob.ExePath, CurrentJob.Changelist, gameCrashMsg);
                        // Setting retry ends the loop with success still false, after the failure
                        // mail is sent.
                        retry = true;
                        SendFailMail(metrics);
                        break;
                    default:
                        break;
                }

                // Skipped only in step 4, so a game is launched after every recovery step.
                if (!retry)
                {
                    // It is important that this be called immediately after synch and before RunTheGame because it will wipe out all perf metrics/logs
                    RunTheGame();
                    
                    // Wait until the metrics are complete or the game crashes
                    bool gameCrashed = false; string gameCrashMsgTmp;
                    WaitForMetricsOrCrash(metrics, out gameCrashed, out success, out gameCrashMsgTmp);
                    // Metrics that complete despite a crash still count as success; the crash
                    // message is kept for the record.
                    if (success)
                    {
                        if (gameCrashed)
                        {
                            Log.MessageCtx(LOG_CTX, "Game crashed: {0}, but metrics are complete", gameCrashMsgTmp);
                            gameCrashMsg = gameCrashMsgTmp;
                        }
                        else
                        {
                            Log.MessageCtx(LOG_CTX, "All metrics complete");
                        }
                    }
                    else
                    {
                        Log.MessageCtx(LOG_CTX, "Game crashed: {0}", gameCrashMsgTmp);
                        gameCrashMsg = gameCrashMsgTmp;
                    }

                    // If the game crashed or the metrics are incomplete, move on to the next test.
                    if (gameCrashed || !success)
                    {
                        // Only matters when success is false, because a successful run ends the
                        // loop anyway.
                        currTest++;
                    }
                }
            } while (!success && !retry);
            
            // Runs whatever the outcome, so the machines are left shut down and cleaned up after
            // both success and failure.
            ShutdownTheGame();
            CleanupObservers();
            CleanupTargets();
            
            return success;
        }

        /// <summary>
        /// Uses the TargetLogObservers to monitor the state of the game as it goes
        /// through our loop of metrics digestion
        /// </summary>
        /// <param name="gameCrashed"></param>
        /// <param name="metricsComplete"></param>
        /// <param name="gameCrashMsg"></param>
        public void WaitForMetricsOrCrash(MetricMonitor metrics, out bool gameCrashed, out bool metricsComplete, out string gameCrashMsg)
        {
            // Waiting has two phases in one-second ticks. The first lasts up to GameRunTimeMS, and
            // metrics are only searched for in the second, which lasts up to MetricsSearchTimeout.
            // A detected crash ends either phase early.
            Log.MessageCtx(LOG_CTX, "WaitForMetricsOrCrash Waiting {0} ms for the game to finish...", GameRunTimeMS);
            gameCrashed = false;
            metricsComplete = false;
            gameCrashMsg = String.Format("No Messages");

            // Each tick checks the observers and then sleeps, so GameRunTimeMS of 60000 gives up
            // to 60 checks, and the sleep still happens after a crash is found.
            for (int totalDelay = 0; totalDelay < GameRunTimeMS && !gameCrashed; totalDelay += 1000)
            {
                gameCrashed = TickEachObserver(out gameCrashMsg);
                Thread.Sleep(1000);
            }

            // Only read log file, if the game hasn't crashed!!
            if (!gameCrashed)
            {
                // After the game run time, the metrics should be found
                for (int totalDelay = 0; totalDelay < MetricsSearchTimeout && !gameCrashed && !metricsComplete; totalDelay += 1000)
                {
                    gameCrashed = TickEachObserver(out gameCrashMsg);

                    // Look for metrics every 5 seconds
                    if ((totalDelay > 0) && (totalDelay % 5000) == 0)
                    {
                        metricsComplete = metrics.SearchForMetrics();
                    }
                    Thread.Sleep(1000);
                }
            }

            if (metricsComplete)
            {
                // Must do this before killing the game!
                metrics.PublishResults();
            }
            else
            {
                // Tells a launch failure (no location has results) apart from a crash part way
                // through; the count is only logged.
                int locationsWithResults = metrics.MeasureSuccess();
                if (locationsWithResults == 0)
                {
                    Log.MessageCtx(LOG_CTX, "Metrics search timeout.  Game failed to launch or first location crashed.  Retrying");
                }
                else
                {
                    Log.MessageCtx(LOG_CTX, "Metrics search timeout.  {0} location metrics found but there was a crash.", locationsWithResults);
                }
            }
        }

        protected bool TickEachObserver(out string gameCrashMsg)
        {
            // Returns on the first observer showing a fatal message or crash, so later observers
            // are not ticked in that round. The message is that observer's last message, or "No
            // Messages" when its list is empty.
            gameCrashMsg = String.Format("No Messages");
            // Update all monitors
            foreach (SmoketestTargetObserver observer in TargetObservers)
            {
                observer.Tick();

                // Early exit if we have crashed on any machine
                if (observer.LogMonitor != null)
                {
                    if (observer.LogMonitor.HasFatalMessage || observer.LogMonitor.HasCrash)
                    {
                        if (observer.LogMonitor.Messages.Count > 0)
                        {
                            gameCrashMsg = observer.LogMonitor.Messages.Last().Message;
                        }
                        Log.ErrorCtx(LOG_CTX, "{0} crash(s) detected: {1}", observer.LogMonitor.Messages.Count, gameCrashMsg);
                        return true;
                    }
                }
            }
            return false;
        }

        protected void SendFailMail(MetricMonitor metrics)
        {
            // The mail body is made of three parts: the attempts list, the collected crash stacks
            // and messages, and the monitor's remainder text. The subject is built from the
            // branch, platform, changelist, crash count, memory-limit text and a shortened last
            // message.
            StringBuilder attemptsOutput = new StringBuilder();
            StringBuilder crashOutput = new StringBuilder();
            int numCrashes = 0;
            string lastMsgToSubject = "";
            attemptsOutput.AppendFormat("Failed Attempts To Run CL {0} (codebuilder CL {1}):\n", CurrentJob.Changelist.ToString(), CurrentJob.CodeBuilderChangelist.ToString());
            // These numbered lines describe steps 0, 1, 2 and 3 of RunAnalysis.
            attemptsOutput.AppendFormat("1. Data sync to CL {0}.\n", CurrentJob.Changelist.ToString());
            attemptsOutput.AppendFormat("2. Additional run to cover data cache.\n");
            attemptsOutput.AppendFormat("3. Data sync to CL {0}. (latest)\n", DataCL);
            attemptsOutput.AppendFormat("4. Src sync to CL {0} and rebuilt shaders.\n", CurrentJob.Changelist.ToString());

            // Log file attachment: For some reason, if we attach the remote log file x:\... gets appended to the
            //  main body of the e-mail.  x:\ is returned as a unicode character not a valid drive.
            string crashLog = String.Format("x:\\Smoketest\\InProgress\\{0}_0_smoketest.log", Targets[0].IpAddress);
            attemptsOutput.AppendFormat("\nAttached log {0}.\n", crashLog);

            // Do we have threatening memory conditions?            
            string numMemoryLimits = metrics.FailMailFirstCrash(attemptsOutput);

            // Package any critical game crashes for the abstract email and cleanup logging
            foreach (SmoketestTargetObserver observer in TargetObservers)
            {
                if (observer.LogMonitor != null)
                {
                    if (observer.LogMonitor.HasFatalMessage || observer.LogMonitor.HasCrash)
                    {
                        // The read is ended before the messages are used. Afterwards the monitor
                        // is set to null, so this observer is not reported twice or ticked for
                        // crashes again.
                        observer.LogMonitor.EndReadFile();
                        // Append for email
                        if (observer.LogMonitor.Messages.Count > 0)
                        {
                            // Overwritten for each crashed observer, so the subject shows the last
                            // one in TargetObservers order, while crashOutput collects every
                            // observer's stack and message.
                            lastMsgToSubject = observer.LogMonitor.Messages.Last().Message.Trim();
                            numCrashes++;
                            foreach (string stack in observer.LogMonitor.Messages.Last().StackTrace)
                            {
                                crashOutput.AppendLine(stack.Trim());
                            }
                            crashOutput.Append(lastMsgToSubject.Trim());
                        }

                        // Disable log monitor
                        observer.LogMonitor = null;
                    }
                }
            }

            // Add crash info.
            StringBuilder trimmedCrashOutput = new StringBuilder(crashOutput.ToString().Trim());
            // Control characters other than line feeds are turned into spaces before the text goes
            // into the mail body.
            RemoveEscapeCharacters(trimmedCrashOutput);
            trimmedCrashOutput.ToString().Trim();
            CleanupObservers();
            ShutdownTheGame();
            // The subject reports at least one crash, even when no crashed observer had any
            // messages.
            if (numCrashes == 0)
            {
                numCrashes = 1;
            }

            StringBuilder remaindersOutput = new StringBuilder();
            metrics.FailMailRemainders(remaindersOutput); 

            string[] attachedLogs = {crashLog};
            string platform = PlatformUtils.PlatformToRagebuilderPlatform(Platform);

            if (Platform == LORVIVIO.Platform.Platform.Win64)
            {
                // Win64 subjects add the worker's machine name so mails from different PCs can be
                // told apart.
                platform = string.Format("{0} {1}", platform, Environment.MachineName);                
            }
            string trimmedMsg = lastMsgToSubject;
            // Long messages are shortened. Every copy of the first [...] block is removed, then
            // the text is cut to 80 characters. A 100-character message with a 5-character "[abc]"
            // becomes 95 characters and then its first 80. Without a valid bracket pair, the
            // original is simply cut to 80.
            if (lastMsgToSubject.Length > 80)
            {
                int openIndex = lastMsgToSubject.IndexOf('[');
                int closeIndex = lastMsgToSubject.IndexOf(']');
                if (openIndex >= 0 && closeIndex > openIndex)
                {
                    string msgPart = lastMsgToSubject.Replace(lastMsgToSubject.Substring(openIndex, (closeIndex - openIndex + 1)), "");
                    trimmedMsg = msgPart.Substring(0, Math.Min(80, msgPart.Length));
                }
                else
                {
                    trimmedMsg = lastMsgToSubject.Substring(0, 80);
                }
            }
            string mailSubject = String.Format("{0} {1} CL{2} Failure: {3} crashes: {4} {5}.",
                                               Branch.Project.Name, platform,
                                               CurrentJob.Changelist, numCrashes, numMemoryLimits, trimmedMsg);
            string allOutput = String.Format("{0}\n{1}\n{2}", attemptsOutput.ToString(), trimmedCrashOutput.ToString().Trim(), remaindersOutput.ToString());
            Email.SendEmail(Branch.Project.Config, MailRecipients.ToArray(), mailSubject, allOutput, attachedLogs);
            Log.MessageCtx(LOG_CTX, "Mailing failure results...");
         }
             
        private void RemoveEscapeCharacters(StringBuilder str)
        {
            // Edits the builder in place and keeps its length. A "\r\n" becomes " \n", and a tab
            // becomes a single space.
            for (int i = 0; i < str.Length; i++)
            {
                var c = str[i];

                // replace control characters, but keep LF
                if (Char.IsControl(c) && c != '\n')
                {
                    str[i] = ' ';
                }
            }
        }
        #endregion
    }
}
