using System.Windows.Forms;
using System.Runtime;
using System;

namespace LORVIVIO.Base.Forms.Logging
{
    /// <summary>
    /// Generic ILogTarget implementation that writes messages to a
    /// Text Box control.
    /// </summary>
    [System.ComponentModel.Browsable( true )]
    [System.ComponentModel.DesignerCategory( "" )]
    [System.ComponentModel.Description( "Generic log display control (Plain Text)" )]
    public class uiGenericLoggerPlainText : System.Windows.Forms.TextBox, LORVIVIO.Base.Logging.ILogTarget
    {
        #region ILogTarget Message Contract
        public LORVIVIO.Base.Logging.LogLevel? LogLevelOverride { get; set; }
        public bool ShowContext { get; set; }
        public void Flush() { }
        public void Shutdown() { }
        public void ProcessMessages(params LORVIVIO.Base.Logging.Model.LogMessage[] messages)
        {
            LORVIVIO.Base.Forms.Logging.LogTargetMessages.Dispatch(this, messages, LogMessage, LogWarning, LogError, LogDebug);
        }
        #endregion // ILogTarget Message Contract

        #region Constants
        // Message level constants
        private const String sC_s_str_ErrorPrefix = "Error: ";
        private const String sC_s_str_WarningPrefix = "Warning: ";
        private const String sC_s_str_DebugPrefix = "Debug: ";
        #endregion // Constants

        #region Controller Functions
        [System.ComponentModel.Description( "Error message prefix text." ),
        System.ComponentModel.Category( "Message Prefix" )]
        [System.ComponentModel.Browsable( true )]
        public string ErrorPrefix
        {
            get { return this.m_sErrorPrefix; }
            set { this.m_sErrorPrefix = value; }
        }

        [System.ComponentModel.Description( "Warning message prefix text." ),
        System.ComponentModel.Category( "Message Prefix" )]
        [System.ComponentModel.Browsable( true )]
        public string WarningPrefix
        {
            get { return this.m_sWarningPrefix; }
            set { this.m_sWarningPrefix = value; }
        }

        [System.ComponentModel.Description( "Debug message prefix text." ),
        System.ComponentModel.Category( "Message Prefix" )]
        [System.ComponentModel.Browsable( true )]
        public string DebugPrefix
        {
            get { return this.m_sDebugPrefix; }
            set { this.m_sDebugPrefix = value; }
        }

        /// <summary>
        /// Timestamp messages with system time?
        /// </summary>
        [System.ComponentModel.Description( "Flag indicating whether to timestamp messages." ),
        System.ComponentModel.Category( "Other" )]
        [System.ComponentModel.Browsable( true )]
        public bool Timestamp
        {
            get { return m_bTimestamp; }
            set { m_bTimestamp = value; }
        }

        /// <summary>
        /// Property indicating whether the log has errors in it.
        /// </summary>
        public bool HasErrors
        {
            get { return this.m_bHasErrors; }
            protected internal set { this.m_bHasErrors = value; }
        }

        /// <summary>
        /// Property indicating whether the log has warnings in it.
        /// </summary>
        public bool HasWarnings
        {
            get { return this.m_bHasWarnings; }
            protected internal set { this.m_bHasWarnings = value; }
        }
        #endregion // Controller Functions

        #region Member Data
        // Message prefixing controller data
        private String m_sErrorPrefix = sC_s_str_ErrorPrefix;
        private String m_sWarningPrefix = sC_s_str_WarningPrefix;
        private String m_sDebugPrefix = sC_s_str_DebugPrefix;

        private bool m_bTimestamp;
        /// <summary>
        /// Protected so derived loggers can read or reset the flags directly; nothing in this class
        /// clears them.
        /// </summary>
        protected bool m_bHasErrors;
        protected bool m_bHasWarnings;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Timestamping is on by default.
        /// Uses TextBox Text property (not anchored to end)
        /// </summary>
        public uiGenericLoggerPlainText()
            : base()
        {
            // The default constructor turns timestamps on; the other constructor takes the setting
            // from its caller.
            this.Timestamp = true;
        }

        /// <summary>
        /// Timestamping given flag.
        /// Uses TextBox Text property (not anchored to end)
        /// </summary>
        public uiGenericLoggerPlainText(bool timestamp)
            : base()
        {
            this.Timestamp = timestamp;
        }
        #endregion // Constructor(s)

        #region ILogTarget Interface Functions

        /// <summary>
        /// Message event-handler; write contents to the text box.
        /// </summary>
        /// <param name="sender">Sender; typically an ILog object.</param>
        /// <param name="e">Log envent-args.</param>
        public virtual void LogMessage(object sender,
            LORVIVIO.Base.Logging.LogMessageEventArgs e)
        {
            // Messages that arrive after the control is disposed are dropped, and for errors and
            // warnings the flag is not set either.
            if (this.IsDisposed)
                return;

            if (!InvokeRequired)
            {
                // Each append replaces the whole Text string, so the cost of a message grows with
                // the length of the log so far.
                if (Timestamp)
                    this.Text = (this.Text + DateTime.Now.ToString() + " ");
                // The line ends with Environment.NewLine.
                this.Text = (this.Text + e.Message + Environment.NewLine);
            }
            else
            {
                // Called off the UI thread, the same handler is queued on the control's thread and
                // this method runs again there, where InvokeRequired is false and the text is
                // appended.
                LogText logMessage = new LogText(LogMessage);
                // BeginInvoke returns without waiting, so messages from several threads land in
                // the order they reach the message queue, not the order they were raised.
                this.BeginInvoke(logMessage, new object[] { this, e });
            }
        }

        /// <summary>
        /// Message event-handler; write contents to the text box.
        /// </summary>
        /// <param name="sender">Sender; typically an ILog object.</param>
        /// <param name="e">Log envent-args.</param>
        public virtual void LogError(object sender, 
            LORVIVIO.Base.Logging.LogMessageEventArgs e)
        {
            if (this.IsDisposed)
                return;

            // The flag is set before the thread check, so it already reads true on the calling
            // thread while the text is still queued.
            this.HasErrors = true;
            if (!InvokeRequired)
            {
                if (Timestamp)
                    this.Text = (this.Text + DateTime.Now.ToString() + " ");
                // The prefix is written as given, so a null or empty prefix writes the message
                // with no label.
                this.Text = (this.Text + this.m_sErrorPrefix + e.Message + Environment.NewLine);
            }
            else
            {
                LogText logMessage = new LogText(LogError);
                this.BeginInvoke(logMessage, new object[] { this, e });
            }
        }

        /// <summary>
        /// Message event-handler; write contents to the text box.
        /// </summary>
        /// <param name="sender">Sender; typically an ILog object.</param>
        /// <param name="e">Log envent-args.</param>
        public virtual void LogWarning(object sender, 
            LORVIVIO.Base.Logging.LogMessageEventArgs e)
        {
            if (this.IsDisposed)
                return;

            // Set before the thread check for the same reason as HasErrors, so the flag is visible
            // before the queued text is written.
            this.HasWarnings = true;
            if (!InvokeRequired)
            {
                if (Timestamp)
                    this.Text = (this.Text + DateTime.Now.ToString() + " ");
                this.Text = (this.Text + this.m_sWarningPrefix + e.Message + Environment.NewLine);
            }
            else
            {
                LogText logMessage = new LogText(LogWarning);
                this.BeginInvoke(logMessage, new object[] { this, e });
            }
        }

        /// <summary>
        /// Message event-handler; do nothing.
        /// </summary>
        /// <param name="sender">Sender; typically an ILog object.</param>
        /// <param name="e">Log envent-args.</param>
        public virtual void LogDebug(object sender, 
            LORVIVIO.Base.Logging.LogMessageEventArgs e)
        {
            // Debug messages are never written, so DebugPrefix has no effect on what this control
            // shows.
            return;
        }

        /// <summary>
        /// Gets/sets whether this target is enabled.
        /// </summary>
        bool LORVIVIO.Base.Logging.ILogTarget.Enabled
        {
            // Routes the interface property to Control.Enabled, so disabling the log target also
            // disables the text box.
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }
        #endregion // ILogTarget Interface Functions

        #region Private Delgate Declarations
        /// <summary>
        /// Matches the handler signature, so each Log method can wrap itself for BeginInvoke.
        /// </summary>
        private delegate void LogText(object sender, LORVIVIO.Base.Logging.LogMessageEventArgs e);
        #endregion // Private Delegate Declarations
    }

} // LORVIVIO.Base.Forms.Logging namespace
