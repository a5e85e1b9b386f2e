using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// This is an observer of a smoke test target that uses a LogMonitor
    ///  to watch the logfile of the game being launched to the target.
    /// This keeps track of hangs, fatals, and success, and notifies the 
    ///  observer when the run is deemed finished.
    /// </summary>
    class SmoketestTargetObserver
    {
        #region Constructor(s)
        
        public SmoketestTargetObserver(IUniversalLog log, ISmoketestTarget target, string outputDir, IEnumerable<string> successMessages, IEnumerable<string> failureMessages, TimeSpan hangTimeout, TimeSpan logNotFoundTimeout, TimeSpan fatalTimeout, TimeSpan crashStartCoreDumpTimeout, TimeSpan crashEndCoreDumpTimeout)
        {
            m_Log = log;
            m_Target = target;
            m_OutputDir = outputDir;
            m_Running = false;
            m_SuccessMessages = successMessages;
            m_FailureMessages = failureMessages;
            m_HangTimeout = hangTimeout;
            m_LogNotFoundTimeout = logNotFoundTimeout;
            m_FatalTimeout = fatalTimeout;
            m_CrashWaitForStartCoreDumpTimeout = crashStartCoreDumpTimeout;
            m_CrashWaitForEndCoreDumpTimeout = crashEndCoreDumpTimeout;
        }
        #endregion // Constructor(s)

        #region Public Data Members
        public ISmoketestTarget Target
        {
            get { return m_Target; }
        }

        public LogMonitor LogMonitor
        {
            get { return m_LogMonitor; }
            set { m_LogMonitor = value; }
        }

        /// <summary>
        /// Callback function to process the results at the end of a run.
        /// </summary>
        /// <param name="monitor"></param>
        /// <param name="target"></param>
        public delegate void RunFinishedDelegate(LogMonitor monitor, ISmoketestTarget target);
        public RunFinishedDelegate OnRunFinished;

        #endregion // Public Data Members

        #region Public Functions

        /// <summary>
        /// Return if the Target is running (or launching) the game
        /// </summary>
        public bool IsTargetRunningGame()
        {
            return (m_Running || m_Target.IsLaunching);
        }

        public string GetRunTitle()
        {
            return string.Format("{0}[{1}]", m_Target.IpAddress, m_Target.RunIndex);
        }

        public void Tick()
        {
            // If we have a target (that isn't running a game) and it has a Log Monitor...
            // (this is how we know we just launched the game)
            if (!m_Running && !m_Target.IsLaunching && m_Target.HasAttemptedLaunch)
            {
                // TakeMonitor clears the target's copy, so each monitor a launch creates is
                // adopted here once. Later ticks get null until the next launch creates another.
                LogMonitor monitorTemp = m_Target.TakeMonitor();
                if (monitorTemp != null)
                {
                    // The old monitor is disposed before being replaced, so a relaunch on the same
                    // target does not leave the previous log file's monitor open.
                    CleanupLogMonitor();
                    // Add it.
                    m_LogMonitor = monitorTemp;
                    m_Running = true;
                    // Every timeout on the log-not-found path is measured from this moment, not
                    // from when the launch thread started deploying.
                    m_TimeMonitorCreated = DateTime.Now;
                    m_LogMonitor.SetSuccessMessages(m_SuccessMessages);
                    m_LogMonitor.SetFailureMessages(m_FailureMessages);
                }
            }

            // Run the monitor.
            if (m_Running)
            {
                // The monitor is ticked before its results are read, so a success or failure line
                // seen on this tick ends the run now rather than one tick later.
                m_LogMonitor.Tick();
            }

            // If the job has succeeded or failed, notify the view model.
            if (m_Running)
            {
                // A null HasSucceeded means no success or failure message has matched yet. Any
                // non-null value ends the run whatever the value is.
                if (m_LogMonitor.HasSucceeded != null)
                {
                    m_Log.MessageCtx(LOG_CTX, "{0} - Completed with {1}.", GetRunTitle(), m_LogMonitor.HasSucceeded.Value ? "SUCCESS" : "FAILURE");
                    // NotifyRunFinished clears m_Running, so the next block logs "waiting" and
                    // returns. The timeout checks below are not reached for a finished run.
                    NotifyRunFinished();
                }
            }

            // Make sure a job is running.
            if (!m_Running)
            {
                // This is also reached straight after a success or failure, because the run was
                // just ended above.
                m_Log.DebugCtx(LOG_CTX, "{0} - Waiting for game to launch", GetRunTitle());
                return;
            }

            // Handle waiting for the log file to appear.
            if (m_LogMonitor.IsWaitingForFile)
            {
                // TCP STREAMING BUG: launched game doesn't create log file until it's flushed.
                // even waiting ten minutes, sometimes the game doesn't create a log file.

                // Update LogWaitTimer. If it's up, notify the view model that the run is over.
                if ((DateTime.Now - m_TimeMonitorCreated) > m_LogNotFoundTimeout)
                {
                    m_Log.DebugCtx(LOG_CTX, "{0} - Timed out while waiting for log", GetRunTitle());
                    // The callback gets a monitor that never found its file. Handlers should not
                    // expect log contents in this case.
                    NotifyRunFinished();
                }
                else
                {
                    // This can go negative by a second or so near the boundary, because
                    // DateTime.Now is read again after the comparison. For example, 600 s minus
                    // 599.4 s elapsed gives 0.
                    int secondsLeftToTimeout = (int)(m_LogNotFoundTimeout.TotalSeconds - (DateTime.Now - m_TimeMonitorCreated).TotalSeconds);
                    m_Log.DebugCtx(LOG_CTX, "{0} - Waiting for log {1}.. {2} seconds left to timeout", GetRunTitle(), m_LogMonitor.LogFilePath, secondsLeftToTimeout);
                }
                return;
            }

            // Handle a crash.
            if (m_LogMonitor.HasCrash)
            {
                bool shouldEnd = false;
                // A crash has two waits, both measured from the last observed file change. Before
                // a core dump starts, the start timeout applies. After it starts, the end timeout
                // applies.
                if (m_LogMonitor.CoreDumpAttempted)
                {
                    if (m_LogMonitor.CoreDumpSuceeded || m_LogMonitor.CoreDumpFailed)
                    {
                        if (m_LogMonitor.CoreDumpSuceeded)
                            m_Log.MessageCtx(LOG_CTX, "{0} - Crashed.. core dump complete.", GetRunTitle());
                        else
                            m_Log.MessageCtx(LOG_CTX, "{0} - Crashed.. core dump failed.", GetRunTitle());

                        // Reaching a dump outcome alone does not return early. The end-timeout
                        // check below still runs on the same tick, so its log line may also
                        // appear.
                        shouldEnd = true;
                    }

                    // go ahead and wait no matter what, so the debug logger has time to flush output,
                    // before shutting down the next run of the game.
                    int secondsLeftToTimeout = (int)(m_CrashWaitForEndCoreDumpTimeout.TotalSeconds - (DateTime.Now - m_LogMonitor.FileChangeLastObserved).TotalSeconds);
                    // The timer restarts on every log write, so a dump that keeps writing can
                    // extend this wait indefinitely.
                    if ((DateTime.Now - m_LogMonitor.FileChangeLastObserved) > m_CrashWaitForEndCoreDumpTimeout)
                    {
                        m_Log.MessageCtx(LOG_CTX, "{0} - Crashed.. core dump timed out while waiting to finish.", GetRunTitle());
                        shouldEnd = true;
                    }
                    else
                    {
                        m_Log.DebugCtx(LOG_CTX, "{0} - Crashed.. waiting for core dump to finish. {1} seconds left to timeout", GetRunTitle(), secondsLeftToTimeout);
                    }
                }
                else
                {
                    int secondsLeftToTimeout = (int)(m_CrashWaitForStartCoreDumpTimeout.TotalSeconds - (DateTime.Now - m_LogMonitor.FileChangeLastObserved).TotalSeconds);
                    if ((DateTime.Now - m_LogMonitor.FileChangeLastObserved) > m_CrashWaitForStartCoreDumpTimeout)
                    {
                        m_Log.MessageCtx(LOG_CTX, "{0} - Crashed.. core dump timed out while waiting to start.", GetRunTitle());
                        shouldEnd = true;
                    }
                    else
                    {
                        m_Log.DebugCtx(LOG_CTX, "{0} - Crashed.. waiting for core dump to start. {1} seconds left to timeout", GetRunTitle(), secondsLeftToTimeout);
                    }
                }

                if (shouldEnd)
                {
                    NotifyRunFinished();
                }
                // The crash branch always returns, so a crash takes priority over the fatal and
                // hang checks even when a fatal message is also present.
                return;
            }


            // After a fatal error, continue to wait for the fatal timeout, in case other log lines are still coming.
            else if (m_LogMonitor.HasFatalMessage)
            {
                int secondsLeftToTimeout = (int)(m_FatalTimeout.TotalSeconds - (DateTime.Now - m_LogMonitor.FileChangeLastObserved).TotalSeconds);
                // This is measured from the last file change, not from when the fatal appeared, so
                // trailing lines keep resetting the wait.
                if ((DateTime.Now - m_LogMonitor.FileChangeLastObserved) > m_FatalTimeout)
                {
                    m_Log.MessageCtx(LOG_CTX, "{0} - Fatal message observed.", GetRunTitle());
                    NotifyRunFinished();
                }
                else
                {
                    m_Log.DebugCtx(LOG_CTX, "{0} - Fatal message observed. {1} seconds left to timeout", GetRunTitle(), secondsLeftToTimeout);
                }
            }

            // Handle a possible hang.
            else if ((DateTime.Now - m_LogMonitor.FileChangeLastObserved) > m_HangTimeout)
            {
                m_Log.MessageCtx(LOG_CTX, "{0} - Hang detected.", GetRunTitle());
                NotifyRunFinished();
            }

            // Otherwise, we are still waiting for log contents
            else
            {
                m_Log.DebugCtx(LOG_CTX, "{0} - {1} errors", GetRunTitle(), m_LogMonitor.Messages.Count);
            }
        }
        #endregion // Public Functions

        #region Private Functions
        /// <summary>
        /// Ends a run, notifying the callback if a run was in progress.
        /// </summary>
        public void NotifyRunFinished()
        {
            // The callback fires only while a run is active, so repeated calls after the end do
            // not notify twice. The flag is cleared either way.
            if (m_Running)
            {
                if (OnRunFinished != null)
                {
                    OnRunFinished(m_LogMonitor, m_Target);
                }
            }
            m_Running = false;
        }

        /// <summary>
        /// The monitor is disposed and dropped. Any reference already passed to OnRunFinished then
        /// points to a disposed object.
        /// </summary>
        public void CleanupLogMonitor()
        {
            if (m_LogMonitor != null)
            {
                m_LogMonitor.Dispose();
                m_LogMonitor = null;
            }
        }
        #endregion // Private Functions

        #region Private Data Members
        private ISmoketestTarget m_Target;
        private LogMonitor m_LogMonitor;
        private IUniversalLog m_Log;
        private string m_OutputDir;
        private IEnumerable<string> m_SuccessMessages;
        private IEnumerable<string> m_FailureMessages;
        private bool m_Running;
        private TimeSpan m_LogNotFoundTimeout;
        private TimeSpan m_HangTimeout;
        private TimeSpan m_FatalTimeout;
        private TimeSpan m_CrashWaitForStartCoreDumpTimeout;
        private TimeSpan m_CrashWaitForEndCoreDumpTimeout;
        private DateTime m_TimeMonitorCreated;
        #endregion // Private Data Members

        #region Private Static Data Members
        protected static readonly String LOG_CTX = "Smoke Test Target Observer";
        #endregion
    }

} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
