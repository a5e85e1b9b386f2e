using System;
using System.Linq;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Base of the log targets. A derived target handles messages either as event arguments
    /// (override <see cref="ProcessMessageCore"/>) or as stored messages (override
    /// <see cref="ProcessMessagesCore"/>); the other form is converted to the one it handles.
    /// </summary>
    public abstract class LogTargetBase : ILogTarget
    {
        #region Member Data
        /// <summary>
        /// Set by Shutdown; a target that is shut down drops any further messages.
        /// </summary>
        private bool m_bShutdown;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Whether the target processes the messages it is given.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Null means the target follows the log's level; a value overrides it for this target
        /// only.
        /// </summary>
        public LogLevel? LogLevelOverride { get; set; }

        /// <summary>
        /// Whether messages are written with their timestamp.
        /// </summary>
        public bool Timestamp { get; set; }

        /// <summary>
        /// Whether messages are written with their context.
        /// </summary>
        public bool ShowContext { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises the target's switches.
        /// </summary>
        protected LogTargetBase(bool enabled, bool outputTimestamps, bool outputContext)
        {
            this.Enabled = enabled;
            this.Timestamp = outputTimestamps;
            this.ShowContext = outputContext;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Attaches this target to a log, so it receives the log's messages.
        /// </summary>
        public void Connect(ILog log)
        {
            if (log == null)
                throw new ArgumentNullException("log");
            if (!log.IsAttached(this))
                log.AttachTarget(this);
        }

        /// <summary>
        /// Handles one message raised by a log.
        /// </summary>
        public void ProcessMessage(LogMessageEventArgs args)
        {
            if (!this.Enabled || m_bShutdown)
                return;
            this.ProcessMessageCore(args);
        }

        /// <summary>
        /// Handles a batch of stored messages.
        /// </summary>
        public void ProcessMessages(params LogMessage[] messages)
        {
            if (!this.Enabled || m_bShutdown || messages == null)
                return;
            LogMessage[] present = messages.Where(item => item != null).ToArray();
            if (present.Length > 0)
                this.ProcessMessagesCore(present);
        }

        /// <summary>
        /// Writes out anything the target holds back; nothing by default.
        /// </summary>
        public virtual void Flush()
        {
        }

        /// <summary>
        /// Flushes the target and stops it taking messages.
        /// </summary>
        public virtual void Shutdown()
        {
            if (m_bShutdown)
                return;
            this.Flush();
            m_bShutdown = true;
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Handles one message; by default as a stored message in the default system context.
        /// </summary>
        protected virtual void ProcessMessageCore(LogMessageEventArgs args)
        {
            this.ProcessMessagesCore(new LogMessage(args, null));
        }

        /// <summary>
        /// Handles stored messages; by default one by one as event arguments.
        /// </summary>
        protected virtual void ProcessMessagesCore(params LogMessage[] messages)
        {
            foreach (LogMessage message in messages)
                this.ProcessMessageCore(new LogMessageEventArgs(message));
        }
        #endregion // Protected Methods
    } // LogTargetBase
} // LORVIVIO.Base.Logging namespace
