using System;
using System.Diagnostics;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.EventLog
{
    public class EventLog
        : ILogTarget
    {
        #region Member Variables

        /// <summary>
        /// Flag tracking whether the log target is enabled.
        /// </summary>
        private bool m_bEnabled;

        /// <summary>
        /// Flag tracking whether the log target is timestamping.
        /// </summary>
        private bool m_bTimestamp;

        private System.Diagnostics.EventLog m_EventLog;

        /// <summary>
        /// Flag tracking whether any errors have been in the log. 
        /// </summary>
        protected bool m_bHasErrors;

        /// <summary>
        /// Flag tracking whether any warnings have been in the log. 
        /// </summary>
        protected bool m_bHasWarnings;
        #endregion Member Variables

        #region Properties

        /// <summary>
        /// Flag tracking whether the log target is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
            }
        }

        /// <summary>
        /// Flag tracking whether the log target is timestamping.
        /// </summary>
        public bool Timestamp
        {
            get
            {
                return m_bTimestamp;
            }
            set
            {
                m_bTimestamp = value;
            }
        }

        /// <summary>
        /// Flag tracking whether any errors have been in the log. 
        /// </summary>
        public bool HasErrors
        {
            get { return m_bHasErrors; }
            protected internal set { m_bHasErrors = value; }
        }

        /// <summary>
        /// Flag tracking whether any warnings have been in the log. 
        /// </summary>
        public bool HasWarnings
        {
            get { return m_bHasWarnings; }
            protected internal set { m_bHasWarnings = value; }
        }
        #endregion Properties

        #region Constructor(s)
        public EventLog(String source, String logname)
        {
            Enabled = true;
            Timestamp = true;

            // Checking for and creating a source usually needs administrative rights. Without them
            // this constructor can throw, and no instance is created.
            if (!System.Diagnostics.EventLog.SourceExists(source))
                System.Diagnostics.EventLog.CreateEventSource(source, logname);

            m_EventLog = new System.Diagnostics.EventLog();
            m_EventLog.Source = source;
            // Log must name the log the source was registered under. If the source already exists
            // under a different log, WriteEntry can fail.
            m_EventLog.Log = logname;
        }
        #endregion // Constructor(s)

        #region Logging Methods

        /// <summary>
        /// Log a message to this event log class.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public void LogMessage(Object sender, LogMessageEventArgs e)
        {
            if (!Enabled)
                return;

            // Timestamp is not used, because event log entries carry their own time.
            m_EventLog.WriteEntry(e.Message, System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// Log an error to this event log class.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public void LogError(Object sender, LogMessageEventArgs e)
        {
            if (!Enabled)
                return;
            // Unlike GenericLogFile.LogWarning, both flags are set only while the target is
            // enabled.
            HasErrors = true;
            m_EventLog.WriteEntry(e.Message, System.Diagnostics.EventLogEntryType.Error);
        }

        /// <summary>
        /// Log a warning to this event log class.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public void LogWarning(Object sender, LogMessageEventArgs e)
        {
            if (!Enabled)
                return;
            HasWarnings = true;
            m_EventLog.WriteEntry(e.Message, System.Diagnostics.EventLogEntryType.Warning);
        }

        /// <summary>
        /// Log a debug message to this event log class.
        /// </summary>
        /// <param name="sender">Object that raised the LogMessage event.</param>
        /// <param name="e">Arguments passed with the LogMessage event.</param>
        public void LogDebug(Object sender, LogMessageEventArgs e)
        {
        }
        #endregion // Logging Methods

        #region ILogTarget
        /// <summary>
        /// Level override used by the logs this target is attached to.
        /// </summary>
        public LogLevel? LogLevelOverride { get; set; }

        /// <summary>
        /// Not used by this target.
        /// </summary>
        public bool ShowContext { get; set; }

        /// <summary>
        /// Hands messages from a log to the handler of their level.
        /// </summary>
        public void ProcessMessages(params LogMessage[] messages)
        {
            LogTargetRouting.Route(this, messages, LogMessage, LogError, LogWarning, LogDebug);
        }

        /// <summary>
        /// Entries are written at once, so there is nothing to flush.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Releases the event log.
        /// </summary>
        public void Shutdown()
        {
            m_EventLog.Dispose();
        }
        #endregion // ILogTarget

    }
}
