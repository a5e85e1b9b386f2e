/*
 * A text box that acts as a log target, appending plain, warning and error messages as lines of
 * text. ProcessMessages hands each batch to LogTargetMessages.Dispatch together with the four
 * handler methods, and the handlers can also be subscribed to log events directly. Each handler
 * ignores calls after disposal and moves calls from other threads onto the UI thread with
 * BeginInvoke. On the UI thread it appends an optional timestamp, the prefix for its kind and the
 * message. Flush and Shutdown do nothing because each line goes into Text when its handler runs.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Generic log display control (Plain Text)
    /// </summary>
    [Browsable(true)]
    [DesignerCategory("")]
    [Description("Generic log display control (Plain Text)")]
    public class uiGenericLoggerPlainText : TextBox, ILogTarget
    {
        #region ILogTarget Message Contract
        public LORVIVIO.Base.Logging.LogLevel? LogLevelOverride { get; set; }
        public bool ShowContext { get; set; }
        public void Flush() { }
        public void Shutdown() { }
        public void ProcessMessages(params LORVIVIO.Base.Logging.Model.LogMessage[] messages)
        {
            // Batched messages reach the text box through the same handlers as event-based
            // logging, including the move onto the UI thread.
            LORVIVIO.Base.Forms.Logging.LogTargetMessages.Dispatch(this, messages, LogMessage, LogWarning, LogError, LogDebug);
        }
        #endregion // ILogTarget Message Contract

        #region Constants
        /// <summary>
        /// Starting prefixes, which the properties below can replace. A null or empty prefix adds
        /// nothing to the line.
        /// </summary>
        private const string sC_s_str_ErrorPrefix = "Error: ";
        private const string sC_s_str_WarningPrefix = "Warning: ";
        private const string sC_s_str_DebugPrefix = "Debug: ";
        #endregion // Constants

        #region Member Data

        private string m_sErrorPrefix = sC_s_str_ErrorPrefix;

        private string m_sWarningPrefix = sC_s_str_WarningPrefix;

        private string m_sDebugPrefix = sC_s_str_DebugPrefix;

        /// <summary>
        /// Each handler reads this when it appends, so a change affects only later lines.
        /// </summary>
        private bool m_bTimestamp;
        #endregion // Member Data

        #region Properties

        /// <summary>
        /// Error message prefix text
        /// </summary>
        [Browsable(true)]
        [Category("Message Prefix")]
        [Description("Error message prefix text.")]
        public string ErrorPrefix
        {
            get { return (m_sErrorPrefix); }
            set { m_sErrorPrefix = value; }
        }

        /// <summary>
        /// Warning message prefix text
        /// </summary>
        [Browsable(true)]
        [Category("Message Prefix")]
        [Description("Warning message prefix text.")]
        public string WarningPrefix
        {
            get { return (m_sWarningPrefix); }
            set { m_sWarningPrefix = value; }
        }

        /// <summary>
        /// Debug message prefix text
        /// </summary>
        [Browsable(true)]
        [Category("Message Prefix")]
        [Description("Debug message prefix text.")]
        public string DebugPrefix
        {
            get { return (m_sDebugPrefix); }
            set { m_sDebugPrefix = value; }
        }

        /// <summary>
        /// Flag indicating whether to timestamp messages
        /// </summary>
        [Browsable(true)]
        [Category("Other")]
        [Description("Flag indicating whether to timestamp messages.")]
        public bool Timestamp
        {
            get { return (m_bTimestamp); }
            set { m_bTimestamp = value; }
        }
        #endregion // Properties

        #region Controller Methods

        /// <summary>
        /// Constructor (default)
        /// </summary>
        public uiGenericLoggerPlainText()
        {
            // Without an argument, lines are timestamped.
            Timestamp = true;
        }

        /// <summary>
        /// Constructor (bool timestamp messages?)
        /// </summary>
        public uiGenericLoggerPlainText(bool timestamp)
        {
            Timestamp = timestamp;
        }
        #endregion // Controller Methods

        #region Controller Methods ~ ILog Interface

        /// <summary>
        /// Log Message Event
        /// </summary>
        public virtual void LogMessage(Object sender, LogMessageEventArgs e)
        {
            // A call posted through BeginInvoke can run after the control is disposed. The posted
            // call re-enters this same method, so the check is repeated on the UI thread.
            if (this.IsDisposed)
                return;

            // Off the UI thread, this same method is posted to the control's thread and the call
            // returns without waiting. The posted call then takes the else branch.
            if (this.InvokeRequired)
            {
                LogText l = new LogText(this.LogMessage);
                this.BeginInvoke(l, new object[] { this, e });
            }
            else
            {
                // The line is DateTime.Now in the current culture's default format plus a space
                // when timestamps are on, then the message and a newline. Each append reassigns
                // the whole Text.
                if (Timestamp)
                    this.Text += DateTime.Now.ToString() + " ";
                this.Text += e.Message + Environment.NewLine;
            }
        }

        /// <summary>
        /// Log Error Message Event
        /// </summary>
        public virtual void LogError(Object sender, LogMessageEventArgs e)
        {
            if (this.IsDisposed)
                return;

            if (this.InvokeRequired)
            {
                LogText l = new LogText(this.LogError);
                this.BeginInvoke(l, new object[] { this, e });
            }
            else
            {
                if (Timestamp)
                    this.Text += DateTime.Now.ToString() + " ";
                // Errors put ErrorPrefix before the message: with the starting prefix, a message
                // "x" becomes "Error: x".
                this.Text += ErrorPrefix + e.Message + Environment.NewLine;
            }
        }

        /// <summary>
        /// Log Warning Message Event
        /// </summary>
        public virtual void LogWarning(Object sender, LogMessageEventArgs e)
        {
            if (this.IsDisposed)
                return;

            if (this.InvokeRequired)
            {
                LogText l = new LogText(this.LogWarning);
                this.BeginInvoke(l, new object[] { this, e });
            }
            else
            {
                if (Timestamp)
                    this.Text += DateTime.Now.ToString() + " ";
                // Same as LogError, but using WarningPrefix.
                this.Text += WarningPrefix + e.Message + Environment.NewLine;
            }
        }

        /// <summary>
        /// Log Debug Message Event
        /// </summary>
        public virtual void LogDebug(Object sender, LogMessageEventArgs e)
        {
        }
        #endregion // Controller Methods ~ ILog Interface

        #region Private Controller Methods

        /// <summary>
        /// Explicit interface member. The log target's Enabled flag is the control's own Enabled,
        /// so disabling the target also disables the text box, and the reverse.
        /// </summary>
        bool ILogTarget.Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }
        #endregion // Private Controller Methods

        #region Private Class

        /// <summary>
        /// Matches the handler signature, so BeginInvoke can call back into each of the three
        /// handlers that post themselves.
        /// </summary>
        private delegate void LogText(Object sender, LogMessageEventArgs e);
        #endregion // Private Class
    }
}
