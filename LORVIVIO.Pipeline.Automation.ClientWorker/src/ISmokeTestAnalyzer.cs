/*
 * Runs a smoke test of a built game executable on one or more targets and gathers what each run
 * leaves behind. A derived class implements RunAnalysis and combines the protected helpers in this
 * order. SyncP4 pulls build data, the executable and its debug files from Perforce and copies them
 * into the branch build folder, and BuildShaders can rebuild shaders. RunTheGame shuts down
 * earlier targets, restarts the listed tools and launches the game on every job target.
 * WatchForCrashes then ticks the observers for the job runtime, and SaveOutputFromRun files each
 * run's log, dump and artifacts. The constructor reads its settings from a string-keyed parameter
 * dictionary and infers the platform from the executable path; the target and observer lists are
 * shared state that grows on each launch and is emptied only by the cleanup methods.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using P4API;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SourceControl.Perforce;
using System.Diagnostics;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    using Platform = global::LORVIVIO.Platform.Platform;

    /// <summary>
    /// Holds one parsed log entry: its text, a severity string and the stack trace lines that
    /// belong to it; StackTrace starts as an empty list, but its setter can replace it with any
    /// list, including null.
    /// </summary>
    internal class LogMessage
    {
        private string m_Message;
        private string m_Severity;
        private List<string> m_StackTrace = new List<string>();

        public string Message
        {
            get
            {
                return m_Message;
            }
            set
            {
                m_Message = value;
            }
        }

        public string Severity
        {
            get
            {
                return m_Severity;
            }
            set
            {
                m_Severity = value;
            }
        }

        public List<string> StackTrace
        {
            get
            {
                return m_StackTrace;
            }
            set
            {
                m_StackTrace = value;
            }
        }
    }

/// <summary>
    /// Automated executable crash analysis and distribution.
    /// </summary>
    internal abstract class ISmokeTestAnalyzer
    {
        #region Conststants

        /// <summary>
        /// Content tree loading logger context string.
        /// </summary>
        protected static readonly String LOG_CTX = "Smoke Test Analyzer";

        /// <summary>
        /// Keys looked up in the Parameters dictionary passed to the constructor; the kill, launch
        /// and mail values are single strings holding semicolon-separated lists.
        /// </summary>
        private static readonly String TOOLS_TO_KILL = @"Tools To Kill";
        private static readonly String TOOLS_TO_LAUNCH = @"Tools To Launch";
        private static readonly String P4_CURRENT_LABEL = @"P4 Current Label";
        private static readonly String APPLICATION_USER_MODEL_ID = @"Durango Application User Model ID";
        private static readonly String MAIL_NOTIFICATION_ADDRESSES = @"Mail Notification Addresses";
        private static readonly String METRICS_SEARCH_TIMEOUT = @"Metrics Search Timeout";

        #endregion // Conststants
        #region Properties

        /// <summary>
        /// Taken from the "P4 Current Label" parameter, or "Latest" when that key is absent.
        /// </summary>
        protected String P4CurrentLabel;

        protected Platform Platform;

        /// <summary>
        /// Game run length in milliseconds, converted from the job's Runtime in minutes;
        /// WatchForCrashes loops over this value in one-second steps.
        /// </summary>
        protected int GameRunTimeMS;

        protected BaseSmokeTestJob CurrentJob;

        protected IBranch Branch;

        /// <summary>
        /// Stays 0 when the "Metrics Search Timeout" parameter is not supplied.
        /// </summary>
        protected int MetricsSearchTimeout;

        protected CommandOptions Options;

        protected IList<string> ToolsToKill;

        protected IList<string> ToolsToLaunch;

        protected IDictionary<string, object> Parameters;

        /// <summary>
        /// Left null when the mail address parameter is absent, unlike the two tool lists, which
        /// fall back to empty lists.
        /// </summary>
        protected IList<string> MailRecipients;

        /// <summary>
        /// LaunchOnAllTargets appends one target here and one observer to m_TargetObservers on each
        /// pass, so the two lists line up by index until one of the cleanup methods clears one of
        /// them.
        /// </summary>
        private List<ISmoketestTarget> m_Targets;
        protected List<ISmoketestTarget> Targets
        {
            get
            {
                return m_Targets;
            }
            set
            {
                m_Targets = value;
            }
        }

        /// <summary>
        /// The collection of smoketest observers to handle each target.
        /// </summary>
        private List<SmoketestTargetObserver> m_TargetObservers;
        protected List<SmoketestTargetObserver> TargetObservers
        {
            get
            {
                return m_TargetObservers;
            }
            set
            {
                m_TargetObservers = value;
            }
        }

        protected IUniversalLog Log
        {
            get;
            set;
        }

        protected ILogTarget LogFile
        {
            get;
            set;
        }

        #endregion // Properties
        #region Controller Methods

        /// <summary>
        /// Copies the collaborators into fields, then parses the optional parameters; each missing
        /// key gets a default or is left unset, as shown below.
        /// </summary>
        public ISmokeTestAnalyzer(IDictionary<String, Object> parameters, IBranch branch, BaseSmokeTestJob job, IUniversalLog log, ILogTarget logFile, CommandOptions options)
        {
            this.CurrentJob = job;
            this.Log = log;
            this.LogFile = logFile;
            this.Parameters = parameters;
            this.Branch = branch;
            this.Options = options;
            // Job Runtime is in minutes, so a Runtime of 5 gives 1000 * 60 * 5 = 300000 ms.
            this.GameRunTimeMS = 1000 * 60 * job.Runtime;

            if (parameters.ContainsKey(TOOLS_TO_KILL))
            {
                string toolsToKillParam = (string)parameters[TOOLS_TO_KILL];
                // Split keeps empty entries, so a value such as "a;;b" yields three names, one of
                // them empty.
                this.ToolsToKill = new List<string>(toolsToKillParam.Split(';'));
            }
            else
                this.ToolsToKill = new List<string>();

            if (parameters.ContainsKey(METRICS_SEARCH_TIMEOUT))
                this.MetricsSearchTimeout = Convert.ToInt32(parameters[METRICS_SEARCH_TIMEOUT]);

            if (parameters.ContainsKey(TOOLS_TO_LAUNCH))
            {
                string toolsToLaunchParam = (string)parameters[TOOLS_TO_LAUNCH];
                this.ToolsToLaunch = new List<string>(toolsToLaunchParam.Split(';'));
            }
            else
                this.ToolsToLaunch = new List<string>();

            if (parameters.ContainsKey(MAIL_NOTIFICATION_ADDRESSES))
            {
                string mailNotificationAddresses = (string)parameters[MAIL_NOTIFICATION_ADDRESSES];
                this.MailRecipients = new List<string>(mailNotificationAddresses.Split(';'));
            }

            if (parameters.ContainsKey(P4_CURRENT_LABEL))
                this.P4CurrentLabel = (string)parameters[P4_CURRENT_LABEL];
            else
                this.P4CurrentLabel = "Latest";
            // Log must already be assigned at this point, because DetectPlatform logs an error
            // when no platform matches; the two lists are created afterwards and start empty.
            this.Platform = DetectPlatform(this.CurrentJob.ExePath);
            this.m_Targets = new List<ISmoketestTarget>();
            this.m_TargetObservers = new List<SmoketestTargetObserver>();
        }

        #endregion // Controller Methods

        /// <summary>
        /// Implemented by each concrete analyzer to drive a full smoke test run with the helpers
        /// below; the meaning of the returned flag is defined by the implementation.
        /// </summary>
        public abstract bool RunAnalysis();

        #region Protected Methods

        /// <summary>
        /// The base version ticks every observer once per second until the runtime has elapsed,
        /// then returns true and leaves the message as "Not set"; it is virtual so that derived
        /// analyzers can stop early or report a crash. With GameRunTimeMS at 300000 the loop runs
        /// 300 times, so the real duration is a little longer than the runtime because Tick itself
        /// takes time.
        /// </summary>
        protected virtual bool WatchForCrashes(out String outCrashMsg)
        {
            int WAIT_MS = 1000;
            outCrashMsg = "Not set";
            for (int i = 0; i < GameRunTimeMS; i += WAIT_MS)
            {
                foreach (SmoketestTargetObserver observer in m_TargetObservers)
                    observer.Tick();

                System.Threading.Thread.Sleep(WAIT_MS);
            }
            return true;
        }

        /// <summary>
        /// This kills the tools like the asset builders/material editor -- it will kill each tool every time a new build is run
        /// </summary>
        protected void KillListedTools()
        {
            foreach (String tool in this.ToolsToKill)
            {
                // GetProcessesByName takes the name without ".exe", so each entry in the kill list
                // has to be a bare process name; it matches every instance with that name and
                // kills all of them.
                Process[] procs = Process.GetProcessesByName(tool);
                foreach (Process p in procs)
                {
                    p.Kill();
                }
                Log.MessageCtx(LOG_CTX, "KillListedTools: Process.Kill() {0}", tool);
            }
            {
                int waitMS = 5000;
                Log.MessageCtx(LOG_CTX, "Waiting {0} ms for commands...", waitMS);
                System.Threading.Thread.Sleep(waitMS);
            }
        }

        protected void LaunchListedTools()
        {
            foreach (String tool in this.ToolsToLaunch)
            {
                // Each entry is a full command line. Environment variables are expanded, doubled
                // backslashes are collapsed to one and the whole line is lower-cased, so arguments
                // end up lower-cased too.
                String expanded = Environment.ExpandEnvironmentVariables(tool);
                String unescaped = expanded.Replace(@"\\", @"\");
                String lowerCased = unescaped.ToLower();

                // Split with no arguments splits on any whitespace. For example,
                // "c:\tools\editor.exe -a -b" gives the executable path "c:\tools\editor.exe" and
                // the arguments "-a -b"; a path that contains spaces would be broken apart.
                String[] elements = lowerCased.Split();
                if (elements.Count() > 0)
                {
                    String executable = Path.GetFileNameWithoutExtension(elements[0]);
                    // The tool is started only when no process with the same base name is already
                    // running, so calling this repeatedly does not start duplicates.
                    if (Process.GetProcessesByName(executable).Length == 0)
                    {
                        Log.MessageCtx(LOG_CTX, "LaunchListedTools {0}", lowerCased);

                        StringBuilder argsBuilder = new StringBuilder();
                        for (int i = 1; i < elements.Count(); i++)
                        {
                            if (argsBuilder.Length > 0)
                                argsBuilder.Append(' ');
                            argsBuilder.Append(elements[i]);
                        }

                        // A failed start is only logged, so one bad entry does not stop the rest
                        // of the list from being launched.
                        try
                        {
                            Process.Start(elements[0], argsBuilder.ToString());
                        }
                        catch (System.Exception ex)
                        {
                            Log.MessageCtx(LOG_CTX, "LaunchListedTools exception process.start {0} {1}", argsBuilder.ToString(), ex.ToString());
                        }
                    }
                }
                else
                {
                    Log.WarningCtx(LOG_CTX, "LaunchListedTools: bad tool to launch {0}.  skipping...", lowerCased);
                }
            }
            {
                int waitMS = 5000;
                Log.MessageCtx(LOG_CTX, "Waiting {0} ms for commands...", waitMS);
                System.Threading.Thread.Sleep(waitMS);
            }
        }

        /// <summary>
        /// The order matters: targets from the previous launch are shut down first (ShutdownTheGame
        /// works on m_Targets), then the listed tools are killed and restarted, and only then is
        /// the game launched. Each of these three steps ends with a 5 second wait.
        /// </summary>
        protected void RunTheGame()
        {
            Log.MessageCtx(LOG_CTX, "Launching game on {0} with {1}", PlatformUtils.PlatformToRagebuilderPlatform(this.Platform), this.CurrentJob.ExePath);
            // kill the game to be sure that we don't launch a game that is already running. same for tools such as Shader Editor.
            ShutdownTheGame();
            KillListedTools();
            LaunchListedTools();
            String branchbuild = Branch.Build;
            // Only the file name of the job's ExePath is kept and placed under the branch build
            // folder, the folder that SyncP4 and CopyFilesToBuild copy the executable into. For
            // example, Build "X:\b\build" and ExePath "...\game.exe" give "X:\b\build/game.exe".
            String exeToLaunch = String.Format(@"{0}/{1}", branchbuild, Path.GetFileName(this.CurrentJob.ExePath));
            switch (this.Platform)
            {
                // Independent and any unlisted platform launch nothing, so no targets or observers
                // are added.
                case Platform.Independent:
                default:
                    break;
                case Platform.PS3:
                    {
                        Log.ErrorCtx(LOG_CTX, "PS3 support removed.  Still in Perforce if needed.");
                    }
                    break;
                case Platform.Xbox360:
                    {
                        Log.ErrorCtx(LOG_CTX, "360 support removed.  Still in Perforce if needed.");
                    }
                    break;
                case Platform.Win64:
                    {
                        // The Win64 and Platform.PS4 branches build the same fields on their own
                        // parameter types; RootDir points at the build folder.
                        SmoketestTargetx64Parameters parameters = new SmoketestTargetx64Parameters();
                        parameters.CommandLineArguments = this.CurrentJob.CommandLine;
                        parameters.ExePath = exeToLaunch;
                        parameters.LogFile = this.CurrentJob.LogFile;
                        parameters.RootDir = branchbuild;

                        // When the job has no target list, nothing is launched and WatchForCrashes
                        // has no observers to tick.
                        if (this.CurrentJob.Targets != null)
                        {
                            // Launch on all the targets for this smoketest session
                            LaunchOnAllTargets(parameters);
                        }
                    }
                    break;
                case Platform.PS4:
                    {
                        SmoketestTargetOrbisParameters parameters = new SmoketestTargetOrbisParameters();
                        parameters.CommandLineArguments = this.CurrentJob.CommandLine;
                        parameters.ExePath = exeToLaunch;
                        parameters.LogFile = this.CurrentJob.LogFile;
                        parameters.RootDir = branchbuild;

                        if (this.CurrentJob.Targets != null)
                        {
                            // Launch on all the targets for this smoketest session
                            LaunchOnAllTargets(parameters);
                        }
                    }
                    break;
                case Platform.XboxOne:
                    {
                        // XboxOne needs the application user model ID from the parameters; without
                        // it the method logs an error and returns before launching anything.
                        if (!this.Parameters.ContainsKey(APPLICATION_USER_MODEL_ID))
                        {
                            Log.ErrorCtx(LOG_CTX, "Durango Application User Model ID must be configured");
                            return;
                        }

                        // Unlike the other platforms, this one takes the job's own ExePath after
                        // branch environment substitution rather than the copy in the build
                        // folder, and it sets no RootDir.
                        String expandedExePath = this.Options.Branch.Environment.Subst(this.CurrentJob.ExePath);
                        SmoketestTargetDurangoParameters parameters = new SmoketestTargetDurangoParameters();
                        parameters.AumID = (String)this.Parameters[APPLICATION_USER_MODEL_ID];
                        parameters.CommandLineArguments = this.CurrentJob.CommandLine;
                        parameters.ExePath = expandedExePath;
                        parameters.LogFile = this.CurrentJob.LogFile;

                        if (this.CurrentJob.Targets != null)
                        {
                            // Launch on all the targets for this smoketest session
                            LaunchOnAllTargets(parameters);
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Syncs the game and rage source trees to the given changelist, runs the platform's shader
        /// rebuild batch file and waits up to 20 minutes. It returns true only when the process
        /// exits within that time with code 0; otherwise the process is killed and false is
        /// returned.
        /// </summary>
        protected bool BuildShaders(string cl)
        {
            Log.MessageCtx(LOG_CTX, "Building Shaders...");
            using (P4 p4 = new P4())
            {
                Log.MessageCtx(LOG_CTX, "Synching src to {0}", cl);

                string srcSyncCommand = String.Format(@"{0}{1}{2} {3}", this.Branch.Code, @"\", "%%1", cl);
                SyncCommand(p4, srcSyncCommand, "src");
                string ragesrcSyncCommand = String.Format(@"{0}{1}{2} {3}", this.Branch.RageCode, @"\", "%%1", cl);
                SyncCommand(p4, ragesrcSyncCommand, "rage src");
            }

            // Start a command prompt process
            string filename = "";
            // Platforms without a batch file leave filename empty, so batchFile ends at the batch
            // folder.
            switch (this.Platform)
            {
                case Platform.Win64:
                    filename = "rsm_rebuild_win32_40.bat";
                    break;
                case Platform.PS4:
                    filename = "Rsm_rebuild_orbis.bat";
                    break;
                case Platform.XboxOne:
                    filename = "Rsm_rebuild_durango.bat";
                    break;
                case Platform.Xbox360:
                case Platform.PS3:
                case Platform.Independent:
                    break;
            }

            string batchFile = String.Format(@"{0}\game\shader_source\VS_Project\batch\{1}", this.Branch.Code, filename);
            Log.MessageCtx(LOG_CTX, "Executing: {0}", batchFile);
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = batchFile;
            TimeSpan TimeOut = new TimeSpan(0, 20, 0); // 20 minutes
            Process process = new Process();
            process.StartInfo = processStartInfo;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.CreateNoWindow = false;
            process.Start();
            // The stderr handler is attached before BeginErrorReadLine so that no asynchronous
            // line arrives without a handler; each line is copied into the log. Standard output is
            // not redirected.
            process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(CmdPromptErrorDataReceived);
            process.BeginErrorReadLine();
            DateTime StartTime = DateTime.Now;
            // Polls once a second instead of blocking in WaitForExit, and leaves the loop as soon
            // as the process has exited.
            while (TimeOut > DateTime.Now - StartTime)
            {
                if (!process.HasExited)
                    Thread.Sleep(1000);
                else
                    break;
            }
            bool buildSuccessful = false;
            if (process.HasExited)
            {
                Log.MessageCtx(LOG_CTX, "Shader Build process exited with code {0}", process.ExitCode);
                if (process.ExitCode == 0)
                {
                    Log.MessageCtx(LOG_CTX, "Shader Build successful");
                    buildSuccessful = true;
                }
            }
            if (!process.HasExited)
            {
                Log.ErrorCtx(LOG_CTX, "Shader Build process did not complete in {0} minutes. Killing...", TimeOut.TotalMinutes);
                process.Kill();
            }

            return buildSuccessful;
        }

        /// <summary>
        /// Asks the server for the single most recent submitted changelist across all depots, not
        /// only this branch; it returns 0 and logs a warning when no record comes back.
        /// </summary>
        protected uint GetP4LatestCL()
        {
            uint CL = 0;
            using (P4 p4 = new P4())
            {
                // get the changelist history
                P4RecordSet result = p4.Run("changes", "-s", "submitted", "-m", "1");
                if (result.Records.Count() >= 1)
                    CL = uint.Parse(result.Records[0]["change"]);
                else
                    Log.WarningCtx(LOG_CTX, "GetP4LatestCL: p4 changes failed.  {0} records returned", result.Records.Count());
            }
            return CL;
        }

        #endregion // Protected Methods

        #region Private Methods

        /// <summary>
        /// For each target name in the job, creates the platform-specific target, launches it with
        /// the shared parameters and attaches an observer. The observer gets the job's output
        /// folder, its success and failure messages and five timeouts that the job gives in
        /// seconds.
        /// </summary>
        private void LaunchOnAllTargets(SmoketestTargetConsoleParameters param)
        {
            foreach (string target in this.CurrentJob.Targets)
            {
                Log.MessageCtx(LOG_CTX, "Launching {0} smoketest client {1}", PlatformUtils.PlatformToFriendlyName(Platform), target);

                ISmoketestTarget platformTarget = null;
                switch (this.Platform)
                {
                    case Platform.Win64:
                        platformTarget = new SmoketestTargetx64(Log, target, Options);
                        break;
                    case Platform.PS4:
                        platformTarget = new SmoketestTargetOrbis(Log, target, Options);
                        break;
                    case Platform.XboxOne:
                        platformTarget = new SmoketestTargetDurango(Log, target, Options);
                        break;
                    case Platform.PS3:
                    case Platform.Independent:
                    case Platform.Xbox360:
                    default:
                        break;
                }


                platformTarget.Launch(param);

                List<string> successMessages = new List<string>();
                List<string> failureMessages = new List<string>();

                // Success and failure messages are passed on only when the job class implements
                // ISmokeTestCompletedMessages; otherwise the observer gets empty lists.
                if (this.CurrentJob is ISmokeTestCompletedMessages)
                {
                    ISmokeTestCompletedMessages msgData = (ISmokeTestCompletedMessages)this.CurrentJob;
                    successMessages.AddRange(msgData.SuccessMessages);
                    failureMessages.AddRange(msgData.FailureMessages);
                }

                SmoketestTargetObserver observer = new SmoketestTargetObserver(Log, platformTarget, this.CurrentJob.OutputDir, successMessages, failureMessages,
                    TimeSpan.FromSeconds(this.CurrentJob.HangTimeout), TimeSpan.FromSeconds(this.CurrentJob.LogNotFoundTimeout), TimeSpan.FromSeconds(this.CurrentJob.FatalTimeout),
                    TimeSpan.FromSeconds(this.CurrentJob.CrashWaitForStartCoreDumpTimeout), TimeSpan.FromSeconds(this.CurrentJob.CrashWaitForEndCoreDumpTimeout));

                // Add the target to the list
                m_Targets.Add(platformTarget);
                m_TargetObservers.Add(observer);
            }
        }

        /// <summary>
        /// Shuts the executable down by file name on every target from the last launch, then always
        /// waits 5 seconds. m_Targets is not cleared here, so CleanupTargets must be called for the
        /// next launch to start from an empty list.
        /// </summary>
        protected void ShutdownTheGame()
        {
            foreach (ISmoketestTarget target in m_Targets)
            {
                target.Shutdown(Environment.ExpandEnvironmentVariables(Path.GetFileName(this.CurrentJob.ExePath)));
            }

            {
                int waitMS = 5000;
                Log.MessageCtx(LOG_CTX, "Waiting {0} ms for commands...", waitMS);
                System.Threading.Thread.Sleep(waitMS);
            }
        }

        protected uint GetP4CurrentSync(P4 p4)
        {
            uint CL = 0;

            // get the list of the clients on the default p4 server and port, clientname is not specified here
            P4RecordSet recordsetClient = p4.Run("info");
            if (recordsetClient.Records.Count() > 0)
            {
                string clientName = recordsetClient.Records[0]["clientName"];

                // get the changelist history for the branch
                P4RecordSet result = p4.Run("changes", "-m1", "@" + clientName);
                if (result.Records.Count() > 0)
                {
                    CL = Convert.ToUInt32(result.Records[0]["change"]);
                    Log.MessageCtx(LOG_CTX, "p4 changes {0} => CL{1}", clientName, CL);
                }
            }
            return CL;
        }

        /// <summary>
        /// Runs one "p4 sync" only when the job's SyncFiles flag is set and returns the
        /// totalFileCount field from the first record. It returns 0 when sync is turned off or when
        /// nothing needed updating.
        /// </summary>
        protected int SyncCommand(P4 p4, string syncCommand, string desc)
        {
            Log.MessageCtx(LOG_CTX, "SyncP4 {0} cmd: {1}", desc, syncCommand);
            int totalFileCount = 0;
            if (this.CurrentJob.SyncFiles)
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                P4RecordSet result = p4.Run("sync", syncCommand);
                if (result.Records.Count() == 0)
                {
                    Log.MessageCtx(LOG_CTX, "SyncP4 {0} complete. File(s) up-to-date", desc);
                }
                else
                {
                    totalFileCount = Convert.ToInt32(result.Records[0]["totalFileCount"]);
                    // The stopwatch is read after the sync returns, so the reported minutes cover
                    // the whole server call.
                    Log.MessageCtx(LOG_CTX, "SyncP4 {0} complete. {1} files(s) updated in {2} minutes", desc, totalFileCount, stopwatch.Elapsed.TotalMinutes);
                }
            }
            else
            {
                Log.WarningCtx(LOG_CTX, "No files updated.  P4 sync prevented by Sync Files config var");
            }
            return totalFileCount;
        }

        /// <summary>
        /// Syncs the loose, common, platform-output and update parts of the build folder to SyncTo.
        /// When includeExecutable is set, it also syncs the executable and its debug files at the
        /// job's CodeBuilderChangelist, which can differ from SyncTo, and then copies them into the
        /// build folder. A SyncTo of "0" skips all syncing.
        /// </summary>
        protected void SyncP4(String SyncTo, bool includeExecutable = true)
        {
            if (String.Equals(SyncTo, "0", StringComparison.CurrentCultureIgnoreCase))
            {
                Log.WarningCtx(LOG_CTX, "No files updated.  Trying to sync to CL0 {0}", SyncTo);
            }
            else
            {
                using (P4 p4 = new P4())
                {
                    Log.MessageCtx(LOG_CTX, "SyncP4 {0}", SyncTo);

                    string sBranchBuild = Branch.Build;

                    // SyncTo is appended with no separator, so it has to carry its own revision
                    // prefix (for example "@1234").
                    string looseSyncCommand = String.Format(@"{0}{1}{2}{3}", sBranchBuild, @"\", "%%1", SyncTo);
                    SyncCommand(p4, looseSyncCommand, "loose");

                    // SyncTo is appended straight after "\..." with no space, so it must carry its
                    // own revision specifier. The loose command above appends it the same way.
                    string commonSyncCommand = String.Format(@"{0}{1}{2}{3}", sBranchBuild, @"\common", @"\...", SyncTo);
                    SyncCommand(p4, commonSyncCommand, "common");

                    string platformSyncCommand = String.Format(@"{0}{1}{2}{3}{4}", sBranchBuild, @"\", PlatformUtils.PlatformToOutputDirectory(Platform), @"\...", SyncTo);
                    SyncCommand(p4, platformSyncCommand, "platform");

                    string updateSyncCommand = String.Format(@"{0}\update\...{1}", sBranchBuild, SyncTo);
                    SyncCommand(p4, updateSyncCommand, "update");

                    if (includeExecutable)
                    {
                        // The executable and debug files always use "@" and CodeBuilderChangelist,
                        // independent of SyncTo.
                        string exeSyncCommand = String.Format(@"{0}{1}{2}", this.CurrentJob.ExePath, "@", this.CurrentJob.CodeBuilderChangelist.ToString());
                        SyncCommand(p4, exeSyncCommand, "exe");
                        IList<string> debugFiles = GetDebugFilesForPlatform(this.CurrentJob.ExePath);

                        foreach (string debugFile in debugFiles)
                        {
                            string debugFileSyncCommand = String.Format(@"{0}@{1}", debugFile, this.CurrentJob.CodeBuilderChangelist.ToString());
                            SyncCommand(p4, debugFileSyncCommand, debugFile);
                        }

                        // This check repeats the one inside CopyFileToBuild, so no copy is
                        // attempted when syncing is turned off.
                        if (this.CurrentJob.SyncFiles)
                            CopyFilesToBuild(this.CurrentJob.ExePath);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the executable first and then each platform debug file next to it into the build
        /// folder. The logged count is the number of debug files found, not the number actually
        /// copied.
        /// </summary>
        private void CopyFilesToBuild(String exePath)
        {
            CopyFileToBuild(exePath); // Copy the exe

            // Copy all debug files over too
            IList<String> debugFiles = GetDebugFilesForPlatform(exePath);
            foreach (String debugFile in debugFiles)
                CopyFileToBuild(debugFile);

            Log.MessageCtx(LOG_CTX, "Copied {0} debug files", debugFiles.Count());
        }

        /// <summary>
        /// Debug files are found by swapping the executable's extension: Win64 and Platform.PS4 get
        /// ".cmp" and ".map", XboxOne gets only ".cmp", and the other platforms get none. The
        /// platform is detected again from the given path rather than taken from the Platform
        /// field.
        /// </summary>
        private IList<String> GetDebugFilesForPlatform(String exePath)
        {
            IList<string> debugFiles = new List<string>();
            Platform platform = DetectPlatform(exePath);
            switch (platform)
            {
                case Platform.Win64:
                    debugFiles.Add(Path.ChangeExtension(exePath, ".cmp"));
                    debugFiles.Add(Path.ChangeExtension(exePath, ".map"));
                    break;
                case Platform.PS4:
                    debugFiles.Add(Path.ChangeExtension(exePath, ".cmp"));
                    debugFiles.Add(Path.ChangeExtension(exePath, ".map"));
                    break;
                case Platform.XboxOne:
                    debugFiles.Add(Path.ChangeExtension(exePath, ".cmp"));
                    break;
                case Platform.Xbox360:
                case Platform.PS3:
                case Platform.Independent:
                    break;
            }
            return debugFiles;
        }

        /// <summary>
        /// Copies the file by name into the build folder, overwriting any existing copy. A
        /// read-only destination is made writable first, because File.Copy with overwrite fails on
        /// read-only files.
        /// </summary>
        private void CopyFileToBuild(String path)
        {
            if (this.CurrentJob.SyncFiles)
            {
                String branchBuild = this.Branch.Build;
                String filename = Path.GetFileName(path);
                String destination = Path.Combine(branchBuild, filename);
                if (File.Exists(destination))
                {
                    FileInfo destinationInfo = new FileInfo(destination);
                    if (destinationInfo.IsReadOnly)
                    {
                        destinationInfo.IsReadOnly = false;
                        destinationInfo.Refresh();
                    }
                }

                // When a process with the file's base name is running, the destination is treated
                // as locked and the copy is skipped with an error; a running game therefore keeps
                // its old executable.
                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(destination)).Length == 0)
                {
                    Log.MessageCtx(LOG_CTX, "Copying files: {0} {1}", path, destination);
                    try
                    {
                        File.Copy(path, destination, true);
                    }
                    catch (Exception e)
                    {
                        Log.ErrorCtx(LOG_CTX, "Can't Copy files: {0} {1}; {2}", path, destination, e.ToString());
                    }
                }
                else
                {
                    Log.ErrorCtx(LOG_CTX, "Can't Copy files: {0} {1}; destination file in use", path, destination);
                }
            }
        }

        /// <summary>
        /// Returns the first enum value, in declaration order, whose ragebuilder platform string
        /// occurs anywhere in the path. Because this is a plain substring test, an earlier value
        /// whose string is contained in a later one's wins. Independent is returned when nothing
        /// matches.
        /// </summary>
        private Platform DetectPlatform(String exePath)
        {
            Platform[] platforms = (Platform[])Enum.GetValues(typeof(Platform));
            foreach (Platform platform in platforms)
            {
                if (exePath.Contains(PlatformUtils.PlatformToRagebuilderPlatform(platform)))
                    return platform;
            }

            Log.ErrorCtx(LOG_CTX, "Platform not found in exePath {0}; defaulting to Independent", exePath);
            return Platform.Independent; // not found anywhere
        }

        /// <summary>
        /// Logs each redirected stdout line; BuildShaders attaches only the stderr handler.
        /// </summary>
        private void CmdPromptOutputDataReceived(object sender, DataReceivedEventArgs dataIn)
        {
            Log.MessageCtx(LOG_CTX, "STDOUT: " + dataIn.Data);
        }

        private void CmdPromptErrorDataReceived(object sender, DataReceivedEventArgs dataIn)
        {
            Log.MessageCtx(LOG_CTX, "STDERR: " + dataIn.Data);
        }

        /// <summary>
        /// Needed by the crash handler to clean up before trying a new smoketest run.
        /// </summary>
        protected void CleanupObservers()
        {
            // Each observer's log monitor is cleaned up before the list is emptied, so the next
            // run does not keep watching old log files.
            foreach (SmoketestTargetObserver observer in m_TargetObservers)
                observer.CleanupLogMonitor();
            m_TargetObservers.Clear();
        }

        /// <summary>
        /// Only empties the list; the targets are not shut down here, so ShutdownTheGame has to run
        /// first if they should be stopped.
        /// </summary>
        protected void CleanupTargets()
        {
            m_Targets.Clear();
        }

        /// <summary>
        /// Gathers one run's output into OutputDir\&lt;log name without
        /// extension&gt;_&lt;yyyyMMddHHmmss&gt;\. For example, game.log becomes
        /// OutputDir\game_&lt;timestamp&gt;\game.log, and the crash dump and the matching artifacts
        /// go into the same folder.
        /// </summary>
        protected void SaveOutputFromRun(LogMonitor monitor, ISmoketestTarget target)
        {
            Log.MessageCtx(LOG_CTX, "Completed run {0}", monitor.LogFilePath);
            Log.MessageCtx(LOG_CTX, "Error Count: {0}", monitor.Messages.Count);
            // Create a subdirectory for combining all the findings
            String subOutputDirectory = String.Format(@"{0}\{1}_{2}\", this.CurrentJob.OutputDir, Path.GetFileNameWithoutExtension(monitor.LogFilePath), DateTime.Now.ToString("yyyyMMddHHmmss"));

            // Copy the log file there
            String logOutputPath = subOutputDirectory + Path.GetFileName(monitor.LogFilePath);
            Log.MessageCtx(LOG_CTX, "Moving logfile: {0} to {1}", monitor.LogFilePath, logOutputPath);
            AttemptMoveOrCopyFile(monitor.LogFilePath, logOutputPath);

            // Copy crash dump there
            if (monitor.CoreDumpSuceeded)
            {
                // Only reached when the monitor reports a successful core dump, so CoreDumpPath is
                // not used for runs without one.
                String crashDumpOutputPath = subOutputDirectory + Path.GetFileName(monitor.CoreDumpPath);
                Log.MessageCtx(LOG_CTX, "Moving dump: {0} to {1}", monitor.CoreDumpPath, crashDumpOutputPath);
                AttemptMoveOrCopyFile(monitor.CoreDumpPath, crashDumpOutputPath);
            }

            // Copy other artifacs
            foreach (String artifact in this.CurrentJob.Artifacts)
            {
                string artifactPattern = artifact;
                // Each artifact entry is a file name pattern. The [TargetIP], [Changelist] and
                // [RunIndex] tokens are replaced with this target's values, so runs on different
                // targets collect different files.
                artifactPattern = artifactPattern.Replace("[TargetIP]", target.IpAddress);
                artifactPattern = artifactPattern.Replace("[Changelist]", this.CurrentJob.Changelist.ToString());
                artifactPattern = artifactPattern.Replace("[RunIndex]", target.RunIndex.ToString());
                // The resulting pattern is a Directory.GetFiles wildcard applied only to the top
                // level of the build folder; subfolders are not searched.
                String[] paths = Directory.GetFiles(this.Branch.Build, artifactPattern, SearchOption.TopDirectoryOnly);
                foreach (String path in paths)
                {
                    string artifactOutputPath = subOutputDirectory + Path.GetFileName(path);
                    Log.MessageCtx(LOG_CTX, "Copying artifact {0}: {1} to {2}", artifact, path, artifactOutputPath);
                    // A file already in the output folder is skipped, because
                    // AttemptMoveOrCopyFile would fail to move or copy over an existing file.
                    if (File.Exists(artifactOutputPath))
                        Log.MessageCtx(LOG_CTX, "  SKIPPING - {0} already exists", artifactOutputPath);
                    else
                        AttemptMoveOrCopyFile(path, artifactOutputPath);
                }
            }
        }

        /// <summary>
        /// Creates the destination folder (doing nothing if it already exists), then tries
        /// File.Move and falls back to File.Copy if the move fails. The copy does not overwrite, so
        /// an existing destination ends in the logged failure. No exception leaves this method.
        /// </summary>
        protected void AttemptMoveOrCopyFile(String from, String to)
        {
            // Create the directory if it doesn't exist; ignore otherwise
            try
            {
                String directory = Path.GetDirectoryName(to);
                Directory.CreateDirectory(directory);
                Log.MessageCtx(LOG_CTX, "Creating directory {0}", directory);
            }
            catch (Exception e)
            {
                Log.MessageCtx(LOG_CTX, "Exception in AttemptMoveFile CreateDirectory: {0}", e.Message);
            }

            try
            {
                // When the move works, the source file is gone; when only the copy works, the
                // source stays in place.
                File.Move(from, to);
            }
            catch (Exception)
            {
                // Case where a client is still holding onto the file (i.e. an instance of the game didn't finish running)
                Log.DebugCtx(LOG_CTX, "Could not move file {0}.. may still be in use. Attempting to copy.", from);
                try
                {
                    File.Copy(from, to);
                }
                catch (Exception e)
                {
                    Log.MessageCtx(LOG_CTX, "Could not move or copy file {0} to {1}", from, to);
                    Log.MessageCtx(LOG_CTX, "Exception in AttemptMoveFile Move/Copy: {0}", e.Message);
                }
            }
        }

        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
