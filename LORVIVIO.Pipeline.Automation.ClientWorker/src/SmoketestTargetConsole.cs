using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Parameters for a console game launch.
    /// </summary>
    class SmoketestTargetConsoleParameters
    {
        /// <summary>
        /// Where to look for the game's logfile.  
        /// Uses keywords '[TargetIP]' and '[RunIndex]'
        ///</summary>
        public String LogFile
        {
            get { return m_LogFile; }
            set { m_LogFile = value; }
        }

        /// <summary>
        /// Path to the game executable on the target.
        /// This value should not include any quotes.
        /// </summary>
        public String ExePath
        {
            get { return m_ExePath; }
            set { m_ExePath = value; }
        }
        /// <summary>
        /// Command-line arguments to pass to the game executable
        /// Uses keywords '[TargetIP]' and '[RunIndex]'
        ///</summary>
        public String CommandLineArguments
        {
            get { return m_CommandLineArguments; }
            set { m_CommandLineArguments = value; }
        }

        private String m_LogFile;
        private String m_ExePath;
        private String m_CommandLineArguments;
    }

    /// <summary>
    /// A console involved in smoke tests.
    /// </summary>
    abstract partial class SmoketestTargetConsole : ISmoketestTarget
    {
        #region Constructor

        public SmoketestTargetConsole(IUniversalLog log, string ipAddress, CommandOptions options)
        {
            m_Log = log;
            m_IpAddress = ipAddress;
            Options = options;
        }

        #endregion //Constructor

        #region Properties
        /// <summary>
        /// The IP address this target should connect to. For consoles, this is verbatim, for PC this is interpretted as the max # of cores.
        /// </summary>
        public String IpAddress
        {
            get { return m_IpAddress; }
            set { m_IpAddress = value; }
        }

        /// <summary>
        /// Keep track of the log file path.
        /// </summary>
        public String LogFilePath
        {
            get { return m_LogFilePath; }
            set { m_LogFilePath = value; }
        }

        /// <summary>
        /// Set the Monitor.
        /// </summary>
        public LogMonitor Monitor
        {
            set { m_Monitor = value; }
        }

        /// <summary>
        /// This is true both before a launch and after the observer has taken the monitor with
        /// TakeMonitor.
        /// </summary>
        public bool IsMonitorNull() { return m_Monitor == null; }

        /// <summary>
        /// Move the Monitor out of this object.
        /// </summary>
        public LogMonitor TakeMonitor()
        {
            // Ownership passes to the caller, and this object drops its reference. A second call
            // returns null until DoLaunch assigns a new monitor.
            LogMonitor old = m_Monitor;
            m_Monitor = null;
            return old;
        }

        public IUniversalLog Log
        {
            get { return m_Log; }
            set { m_Log = value; }
        }

        /// <summary>
        /// Get/set the commandline.
        /// </summary>
        public SmoketestTargetConsoleParameters Parameters
        {
            get { return m_Parameters; }
            set { m_Parameters = value; }
        }

        /// <summary>
        /// Get/Set the run index.
        /// </summary>
        public int RunIndex
        {
            get { return m_RunIndex; }
            set { m_RunIndex = value; }
        }

        public bool HasAttemptedLaunch
        {
            get { return m_HasAttemptedLaunch; }
            set { m_HasAttemptedLaunch = value; }
        }

        public bool IsLaunching
        {
            // LaunchTheThread nulls the thread when deploy and launch finish. Whoever starts the
            // launch must set LaunchThread before starting it, or the observer may see a false
            // state during the launch.
            get { return !(m_LaunchThread == null); }
        }

        public Thread LaunchThread
        {
            get { return m_LaunchThread; }
            set { m_LaunchThread = value; }
        }
        #endregion // Properties

        #region Virtual Functions
        /// <summary>
        /// Whether the process 'executable' is currently running.
        /// </summary>
        /// <param name="executable"></param>
        public virtual bool IsRunning(string executable)
        {
            // The base class cannot query the target, so it always reports the process as running.
            // Only the x64 target checks the real process.
            return true;
        }

        public bool CanLaunch()
        {
            // A target can launch again only after the previous launch thread has finished and
            // cleared itself.
            return (m_LaunchThread == null);
        }
        #endregion

        #region Functions
        protected abstract bool DoLaunch(string param);
        
        /// <summary>
        /// Launches the game on a target.
        /// </summary>
        public void Relaunch()
        {
            Launch(m_Parameters);
        }

        protected virtual void LaunchTheThread()
        {
            string ExpandedExePath = Environment.ExpandEnvironmentVariables(m_Parameters.ExePath);
            if (DoDeploy(ExpandedExePath))
            {
                // RunIndex starts at -1, so the first successful deploy launches as run 0. The
                // increment happens before DoLaunch so that [RunIndex] in paths matches this run.
                ++RunIndex;
                // The launch result is ignored. HasAttemptedLaunch is set below even if the launch
                // failed.
                DoLaunch("");
            }

            // Forget the thread we launched on.
            // This also indicates to the observer that we are done deploying.
            m_LaunchThread = null;
            // Note that this is the first time we tried launching a game on this machine.
            // (If this is true, and someone calls to relaunch this machine,
            //  we can guarantee they are restarting the game process..  the game never ends
            //  on its own)
            m_HasAttemptedLaunch = true;
        }

        /// <summary>
        /// Perform pre-launch deployment.  Console implementations of this virtual function will need to run an external tool with arguments (i.e. XDK's deploy.exe).  
        /// </summary>
        /// <param name="gameExecutable">Path to the executable being deployed.</param>
        protected virtual bool DoDeploy(String gameExecutable)
        {
            // Defaults to doing nothing...
            return true;
        }

        protected bool RunExternalTool(String executable, String args, TimeSpan waitTime)
        {
            Log.MessageCtx(LOG_CTX, "Executing: {0} {1}", executable, args);

            // Setup the ProcessStartInfo object
            System.Diagnostics.ProcessStartInfo ExternalToolStart = new System.Diagnostics.ProcessStartInfo();
            ExternalToolStart.FileName = executable;
            ExternalToolStart.Arguments = args;

            // Create the process using the ^ setup above.  
            System.Diagnostics.Process ExternalTool = new System.Diagnostics.Process();
            ExternalTool.StartInfo = ExternalToolStart;
            ExternalTool.StartInfo.UseShellExecute = false;
            ExternalTool.StartInfo.RedirectStandardOutput = true;
            ExternalTool.StartInfo.RedirectStandardError = true;
            ExternalTool.StartInfo.RedirectStandardInput = true;
            ExternalTool.StartInfo.CreateNoWindow = false;

            // Start the external tool process and register event handlers
            ExternalTool.Start();
            ExternalTool.OutputDataReceived += new DataReceivedEventHandler(OutputDataReceived);
            ExternalTool.ErrorDataReceived += new DataReceivedEventHandler(ErrorDataReceived);
            ExternalTool.BeginOutputReadLine();
            ExternalTool.BeginErrorReadLine();

            /* Wait here for the process to finish.  Cancel after waitTime */
            DateTime startWait = DateTime.Now;
            // The process is polled once a second, so a slow tool can take up to waitTime plus
            // about one second before this method returns.
            while ((waitTime > (DateTime.Now - startWait)) && (!ExternalTool.HasExited))
            {
                Thread.Sleep(1000);
            }

            // A timeout, or a non-zero exit code, counts as failure.
            bool result = false;

            // Check the exit code if it finished.
            if (ExternalTool.HasExited)
            {
                Log.MessageCtx(LOG_CTX, "Exit code was {0}", ExternalTool.ExitCode);
                if (ExternalTool.ExitCode == 0)
                {
                    result = true;
                }
            }

            /* If the process hasn't finished, kill it.  */
            if (!ExternalTool.HasExited)
            {
                // Only the process started here is killed. Any child processes it spawned are not
                // covered by this call.
                ExternalTool.Kill();
            }

            return result;
        }

        protected void OutputDataReceived(object sender, DataReceivedEventArgs dataIn)
        {
            if (dataIn.Data != null)
            {
                // These run on a thread-pool callback. An exception that escaped here would not
                // reach the launch thread, so it is logged instead.
                try
                {
                    Log.MessageCtx(LOG_CTX, "Deploy STDOUT:{0}", dataIn.Data);
                }
                catch (Exception e)
                {
                    Log.MessageCtx(LOG_CTX, "Deploy STDOUT: exception: {0}", e);
                }
            }
        }

        public void ErrorDataReceived(object sender, DataReceivedEventArgs dataIn)
        {
            if (dataIn.Data != null)
            {
                try
                {
                    Log.MessageCtx(LOG_CTX, "Deploy STDERR:{0}", dataIn.Data);
                }
                catch (Exception e)
                {
                    Log.MessageCtx(LOG_CTX, "Deploy STDERR: exception: {0}", e);
                }
            }

        }
        #endregion

        #region Private Members
        private String m_IpAddress;
        private String m_LogFilePath;
        private LogMonitor m_Monitor;
        private IUniversalLog m_Log;
        private SmoketestTargetConsoleParameters m_Parameters;
        /// <summary>
        /// A RunIndex of -1 means no launch has happened yet. Each successful deploy raises it by
        /// one before the launch.
        /// </summary>
        private int m_RunIndex = -1;
        private bool m_HasAttemptedLaunch;
        private Thread m_LaunchThread;
        #endregion

        #region Protected Members
        protected CommandOptions Options;
        #endregion

        protected static readonly String LOG_CTX = "Smoke Test Target (Console)";
    }

    /// <summary>
    /// Parameters for a DURANGO launch.
    /// </summary>
    class SmoketestTargetDurangoParameters : SmoketestTargetConsoleParameters
    {
        /// <summary>
        /// A string that identifies the app we want to launch on the target device.
        /// </summary>
        public String AumID
        {
            get { return m_AumID; }
            set { m_AumID = value; }
        }

        private String m_AumID;
    }

    class SmoketestTargetDurango : SmoketestTargetConsole
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log"></param>
        public SmoketestTargetDurango(IUniversalLog log, string ipAddress, CommandOptions options)
            : base(log, ipAddress, options)
        {
        }

        protected override void LaunchTheThread()
        {
            string ExpandedExePath = Environment.ExpandEnvironmentVariables(Parameters.ExePath);
            // If the parameters are not the Durango subclass, nothing is deployed and neither
            // LaunchThread nor HasAttemptedLaunch is reset. IsLaunching then stays true for as
            // long as the thread field stays set.
            SmoketestTargetDurangoParameters durangoParamsPtr = Parameters as SmoketestTargetDurangoParameters;
            if (durangoParamsPtr != null)
            {
                string aumid = durangoParamsPtr.AumID;

                // This override does not increment RunIndex, so [RunIndex] keeps the same value on
                // every Durango relaunch.
                if (DoDeploy(ExpandedExePath))
                {
                    DoLaunch(aumid);
                }

                // Forget the thread we launched on.
                // This also indicates to the observer that we are done deploying.
                LaunchThread = null;
                // Note that this is the first time we tried launching a game on this machine.
                // (If this is true, and someone calls to relaunch this machine,
                //  we can guarantee they are restarting the game process..  the game never ends
                //  on its own)
                HasAttemptedLaunch = true;
            }
        }

        /// <summary>
        /// Launch the game on another thread.
        /// </summary>
        /// <param name="param"></param>
        public override void Launch(SmoketestTargetConsoleParameters param)
        {
            base.Launch(param);
        }

        /// <summary>
        /// deploy the game to the target using a syscmd batch job
        /// </summary>
        protected override bool DoDeploy(String gameExecutable)
        {
            // Deploy the game using a batch file, which
            // must be called using its full path.

            FileInfo gameExe = new FileInfo(gameExecutable);

            TimeSpan timeoutDurationXPWait = new TimeSpan(0, 1, 0); // timout to kill any external process, wait up to 1 minute

            // The quotes are part of the expanded string. This is needed because XDK install paths
            // can contain spaces.
            string xbconnectPath = Environment.ExpandEnvironmentVariables("\"%DurangoXDK%\\bin\\xbconnect.exe\"");
            // The console is connected first. If the connection fails, the deploy batch is never
            // run against an unknown target.
            if (!RunExternalTool(xbconnectPath, IpAddress, timeoutDurationXPWait))
            {
                // Well, that failed, so we can't do anything.
                Log.ErrorCtx(LOG_CTXD, "Failed to connect to Durango devkit at IP: {0}. Canceling test!", IpAddress);
                return false;
            }

            // Deploy the game... 
            String deployPath = String.Format("{0}\\xbo_scripts\\deploy_execs.bat", Options.Branch.Build);

            Log.MessageCtx(LOG_CTXD, "Deploy package...");
            return RunExternalTool(deployPath, "", timeoutDurationXPWait);
        }

        protected override bool DoLaunch(String AUMID)
        {
            String logFilePath = Parameters.LogFile;
            logFilePath = logFilePath.Replace("[TargetIP]", IpAddress);
            // Placeholders are replaced before the monitor is built, so the observer watches
            // exactly the path passed to the game.
            logFilePath = logFilePath.Replace("[RunIndex]", RunIndex.ToString());

            String commandLineArguments = Parameters.CommandLineArguments;
            commandLineArguments = commandLineArguments.Replace("[TargetIP]", IpAddress);
            commandLineArguments = commandLineArguments.Replace("[RunIndex]", RunIndex.ToString());

            // Build a call for running the game on Durango
            String xbapp = Environment.ExpandEnvironmentVariables("\"%DurangoXDK%\\bin\\xbapp.exe\"");
            String xbappArgs = String.Format("launch {0} +{1} -logfile={2} {3}", AUMID, Environment.ExpandEnvironmentVariables(Parameters.ExePath), logFilePath, commandLineArguments);

            // Execute the game 
            Log.MessageCtx(LOG_CTXD, "Launch package...");
            LogFilePath = logFilePath;
            Log.MessageCtx(LOG_CTXD, "Log file will be at [[{0}]]", LogFilePath);
            // The monitor is assigned before xbapp runs. If the launch fails, a monitor still
            // exists and the observer will adopt it and time out waiting for the log.
            Monitor = new LogMonitor(LogFilePath); // Monitor the log output for problems (i.e. fatal, crash etc)

            TimeSpan timeoutDurationXPWait = new TimeSpan(0, 1, 0); // timout to kill any external process, wait up to 1 minute
            return RunExternalTool(xbapp, xbappArgs, timeoutDurationXPWait);
        }

        public override void Shutdown(string param)
        {
            String xbreboot = "\"%DurangoXDK%\\bin\\xbreboot.exe\"";
            Process.Start(Environment.ExpandEnvironmentVariables(xbreboot));
        }
        #region Private Static Data Members
        protected static readonly String LOG_CTXD = "Smoke Test Target (Durango)";
        #endregion
    }

    /// <summary>
    /// Parameters for an ORBIS launch.
    /// </summary>
    class SmoketestTargetOrbisParameters : SmoketestTargetConsoleParameters
    {
        public String RootDir
        {
            get { return m_RootDir; }
            set { m_RootDir = value; }
        }
        private String m_RootDir;
    }

    class SmoketestTargetOrbis : SmoketestTargetConsole
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log"></param>
        public SmoketestTargetOrbis(IUniversalLog log, string ipAddress, CommandOptions options)
            : base(log, ipAddress, options)
        {
        }

        protected override bool DoLaunch(String notused)
        {
            // TCP STREAMING BUG: game doesn't find the stream file until you send a flushing log line, which means
            // it takes a LONG LONG time for the streaming pipeline to locate the log file.

            // Arguments for running the game on the Orbis
            SmoketestTargetOrbisParameters paramsPtr = Parameters as SmoketestTargetOrbisParameters;

            // This assumes Orbis parameters. Parameters of any other type make paramsPtr null, and
            // this line throws on the launch thread.
            String logFilePath = paramsPtr.LogFile;
            logFilePath = logFilePath.Replace("[TargetIP]", IpAddress);
            logFilePath = logFilePath.Replace("[RunIndex]", RunIndex.ToString());

            String commandLineArguments = paramsPtr.CommandLineArguments;
            commandLineArguments = commandLineArguments.Replace("[TargetIP]", IpAddress);
            commandLineArguments = commandLineArguments.Replace("[RunIndex]", RunIndex.ToString());

            String orbisRun = Environment.ExpandEnvironmentVariables("\"%SCE_ROOT_DIR%\\ORBIS\\Tools\\Target Manager Server\\bin\\orbis-run.exe\"");
            String orbisRunCommandLine = String.Format("/t:{0} /fsroot {1} /c:all /elf {2} {3} -logfile={4}"
                                                        , IpAddress                                 // Server IP
                                                        , paramsPtr.RootDir                         // RootDir to copy the SELF to 
                                                        , paramsPtr.ExePath                         // Path of SELF on server
                                                        , commandLineArguments                      // Extra Commandline args for the SELF
                                                        , logFilePath                               // This value.. provides where to look for the TTY debug
                                                    );

            // Environment variables are expanded after the placeholders are substituted, so %VAR%
            // written inside RootDir, ExePath or the arguments is expanded too.
            String expandedOrbisRunCommandLine = Environment.ExpandEnvironmentVariables(orbisRunCommandLine);

            // Execute the game 
            Log.MessageCtx(LOG_CTXO, "Launching orbis-run.exe {0}", expandedOrbisRunCommandLine);
            LogFilePath = logFilePath;
            Log.MessageCtx(LOG_CTXO, "Log file will be at [[{0}]]", LogFilePath);
            // The monitor is created before orbis-run starts, so waiting for the log file starts
            // counting once the observer adopts it, whatever the state of the game.
            Monitor = new LogMonitor(LogFilePath); // Monitor the log output for problems (i.e. fatal, crash etc)

            TimeSpan timeoutDurationXPWait = new TimeSpan(0, 1, 0); // timout to kill any external process, wait up to 1 minute
            return RunExternalTool(orbisRun, expandedOrbisRunCommandLine, timeoutDurationXPWait);
        }

        public override void Shutdown(string param)
        {
             // Every orbis-run process on this machine is killed, including those started for
             // other targets. The param argument is ignored.
             Process[] procs = Process.GetProcessesByName("orbis-run");
             foreach ( Process proc in procs )
             {
                 proc.Kill();
             }

             Log.MessageCtx(LOG_CTX, "ShutdownTheGame: Process.Kill() {0}", "orbis-run");
        }
        #region Private Static Data Members
        protected static readonly String LOG_CTXO = "Smoke Test Target (Orbis)";
        #endregion
    }

    /// <summary>
    /// Parameters for an x64 pc launch.
    /// </summary>
    class SmoketestTargetx64Parameters : SmoketestTargetConsoleParameters
    {
        /// <summary>
        /// The root directory is the local mapping for Y: (i.e. the source control root for the game)
        /// So if you sync default to build/dev_beta and all source is under that directory.. here your RootDir would be build/dev_beta
        /// </summary>
        public String RootDir
        {
            get { return m_RootDir; }
            set { m_RootDir = value; }
        }

        private String m_RootDir;
    }

    class SmoketestTargetx64 : SmoketestTargetConsole
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log"></param>
        public SmoketestTargetx64(IUniversalLog log, string ipAddress, CommandOptions options)
            : base(log, ipAddress, options)
        {
            MachineSpecs = new LORVIVIO.Base.Reflection.SystemInfo();
        }

        /// <summary>
        /// Is the process 'executable' is currently running?
        /// </summary>
        /// <param name="executable"></param>
        public override bool IsRunning(string executable)
        {
            Process[] processlist = Process.GetProcessesByName(executable);

            // Only the first matching process is inspected, and the loop always returns on its
            // first pass.
            foreach (Process process in processlist)
            {
                // Is this process still running?
                if (process.HasExited)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool DoLaunch(String notused)
        {
            SmoketestTargetx64Parameters paramsPtr = Parameters as SmoketestTargetx64Parameters;

            String logFilePath = paramsPtr.LogFile;
            logFilePath = logFilePath.Replace("[TargetIP]", IpAddress);
            logFilePath = logFilePath.Replace("[RunIndex]", RunIndex.ToString());

            String commandLineArguments = paramsPtr.CommandLineArguments;
            commandLineArguments = commandLineArguments.Replace("[TargetIP]", IpAddress);
            commandLineArguments = commandLineArguments.Replace("[RunIndex]", RunIndex.ToString());



            // Setup the ProcessStartInfo object
            System.Diagnostics.ProcessStartInfo x64To = new System.Diagnostics.ProcessStartInfo();
            x64To.FileName = @"cmd.exe";

            // Create the process using the ^ setup above.  
            System.Diagnostics.Process x64 = new System.Diagnostics.Process();
            x64.StartInfo = x64To;
            x64.StartInfo.UseShellExecute = false;
            x64.StartInfo.RedirectStandardOutput = true;
            x64.StartInfo.RedirectStandardError = true;
            x64.StartInfo.RedirectStandardInput = true;
            x64.StartInfo.CreateNoWindow = false;

            // Start the external tool process and register event handlers
            x64.Start();
            x64.OutputDataReceived += new DataReceivedEventHandler(OutputDataReceived);
            x64.ErrorDataReceived += new DataReceivedEventHandler(ErrorDataReceived);
            x64.BeginOutputReadLine();
            x64.BeginErrorReadLine();

            /* Write to the push the process startup command to the cmd line interface.  */
            String drive = "x:";

            Log.MessageCtx(LOG_CTX64, "Changing PC drive...{0}", drive);
            // cmd.exe is driven through stdin, and each line runs in order in the same shell. The
            // drive change and cd must come before setenv.bat and start, or the relative launch
            // paths break.
            x64.StandardInput.WriteLine(drive);

            // /d is needed so cd also changes drive when RootDir is on a drive other than the
            // current one.
            String dirChange = string.Join(" ", new string[] { "cd", "/d", paramsPtr.RootDir });
            Log.MessageCtx(LOG_CTX64, "Changing PC directory...{0}", dirChange);
            x64.StandardInput.WriteLine(dirChange);

            String envVars = String.Format("{0}{1}", Environment.ExpandEnvironmentVariables("call \"%RS_TOOLSROOT%\"\\bin\\"), "setenv.bat");
            Log.MessageCtx(LOG_CTX64, "Setting PC env vars...{0}", envVars);
            x64.StandardInput.WriteLine(envVars);

            // "start" detaches the game from this cmd session, so nothing waits for the game to
            // exit. Its exit code is never checked.
            String launchWin64 = String.Format("{0} {1}/{2} {3}{4}/ -logfile={5} {6}", "start", paramsPtr.RootDir, Path.GetFileName(paramsPtr.ExePath), "-rootdir=", paramsPtr.RootDir, logFilePath, commandLineArguments);
            Log.MessageCtx(LOG_CTX64, "Launching win64...{0}", launchWin64);
            x64.StandardInput.WriteLine(launchWin64);

            // Execute the game 
            LogFilePath = logFilePath;
            Log.MessageCtx(LOG_CTX64, "Log file will be at [[{0}]]", LogFilePath);
            // The monitor is created without confirming the game started, so a failed launch shows
            // up only as a log-not-found timeout.
            Monitor = new LogMonitor(LogFilePath); // Monitor the log output for problems (i.e. fatal, crash etc)

            // Wait for the game to start up
            TimeSpan GameStartUpWait = new TimeSpan(0, 0, 10);
            DateTime startWait = DateTime.Now;
            // A fixed 10-second wait gives cmd time to process the queued lines. The method then
            // always returns true, whatever the game did.
            while ((GameStartUpWait > (DateTime.Now - startWait)))
            {
                Thread.Sleep(1000);
            }
            return true;
        }

        public override void Shutdown(string exePath)
        {
            // Kill the running game process 
            String killArgs = String.Format("{0} \"{1}\"", "/F /IM", (exePath ?? String.Empty).Replace("\"", String.Empty));
            Log.MessageCtx(LOG_CTX, "Killing x64 {0} {1}", "taskkill.exe", killArgs);
            Process.Start("taskkill.exe", killArgs);
        }
        public LORVIVIO.Base.Reflection.SystemInfo MachineSpecs;
        #region Private Static Data Members
        protected static readonly String LOG_CTX64 = "Smoke Test Target (x64)";
        #endregion
    }

}
