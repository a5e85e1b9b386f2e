/*
 * Shows log messages in a rich text box, one line per message, with an optional timestamp and a
 * coloured level prefix. ProcessMessages hands each batch to a shared dispatcher together with the
 * four level handlers. The message, warning and error handlers append text, and LogDebug discards
 * its message. Any handler may be called from any thread: off the UI thread it re-posts itself
 * through BeginInvoke, so every text change happens on the control's own thread.
 */
using System;
using System.Drawing;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Winforms control that is able to display "generic" Log messages.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerCategory("")]
    [System.ComponentModel.Description("Generic log display control (Rich Text)")]
    public class uiGenericLogger : System.Windows.Forms.RichTextBox, ILogTarget
    {
        #region ILogTarget Message Contract
        public LORVIVIO.Base.Logging.LogLevel? LogLevelOverride { get; set; }
        public bool ShowContext { get; set; }
        /// <summary>
        /// Flush and Shutdown have nothing to do, because each handler writes its message to the
        /// control as soon as it runs and nothing is buffered.
        /// </summary>
        public void Flush() { }
        public void Shutdown() { }
        public void ProcessMessages(params LORVIVIO.Base.Logging.Model.LogMessage[] messages)
        {
            // Passes this control and the handlers in the order message, warning, error, debug;
            // which handler each message reaches is decided inside Dispatch.
            LORVIVIO.Base.Forms.Logging.LogTargetMessages.Dispatch(this, messages, LogMessage, LogWarning, LogError, LogDebug);
        }
        #endregion // ILogTarget Message Contract

        #region Constants
        /// <summary>
        /// Colours used for drawing: the default resets each new line to black, and the level
        /// colour is applied only to the prefix; Debug shares blue with Info.
        /// </summary>
        private static readonly System.Drawing.Color
            sC_s_rgb_DefaultColour = System.Drawing.Color.Black;
        private static readonly System.Drawing.Color
            sC_s_rgb_InfoColour = System.Drawing.Color.Blue;
        private static readonly System.Drawing.Color
            sC_s_rgb_ErrorColour = System.Drawing.Color.Red;
        private static readonly System.Drawing.Color
            sC_s_rgb_WarningColour = System.Drawing.Color.DarkOrange;
        private static readonly System.Drawing.Color
            sC_s_rgb_DebugColour = System.Drawing.Color.Blue;
        #endregion // Constants

        #region Controller Properties

        /// <summary>
        /// Error message prefix text.
        /// </summary>
        [System.ComponentModel.Category("Message Prefix"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Error message prefix text.")]
        public string ErrorPrefix
        {
            get { return m_sErrorPrefix; }
            set { m_sErrorPrefix = value; }
        }

        /// <summary>
        /// Warning message prefix text.
        /// </summary>
        [System.ComponentModel.Category("Message Prefix"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Warning message prefix text.")]
        public string WarningPrefix
        {
            get { return m_sWarningPrefix; }
            set { m_sWarningPrefix = value; }
        }

        /// <summary>
        /// Debug message prefix text.
        /// </summary>
        [System.ComponentModel.Category("Message Prefix"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Debug message prefix text.")]
        public string DebugPrefix
        {
            get { return m_sDebugPrefix; }
            set { m_sDebugPrefix = value; }
        }

        /// <summary>
        /// Error message prefix text colour.
        /// </summary>
        [System.ComponentModel.Category("Colours"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Error message prefix text colour.")]
        public System.Drawing.Color ErrorColour
        {
            get { return m_ErrorColour; }
            set { m_ErrorColour = value; }
        }

        /// <summary>
        /// Warning message prefix text colour.
        /// </summary>
        [System.ComponentModel.Category("Colours"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Warning message prefix text colour.")]
        public System.Drawing.Color WarningColour
        {
            get { return m_WarningColour; }
            set { m_WarningColour = value; }
        }

        /// <summary>
        /// Debug message prefix text colour.
        /// </summary>
        [System.ComponentModel.Category("Colours"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Debug message prefix text colour.")]
        public System.Drawing.Color DebugColour
        {
            get { return m_DebugColour; }
            set { m_DebugColour = value; }
        }

        /// <summary>
        /// Flag indicating whether to timestamp messages.
        /// </summary>
        [System.ComponentModel.Category("Other"), System.ComponentModel.Browsable(true), System.ComponentModel.Description("Flag indicating whether to timestamp messages.")]
        public bool Timestamp
        {
            // Read on every message, so changing it affects only lines written afterwards.
            get { return m_bTimestamp; }
            set { m_bTimestamp = value; }
        }
        #endregion // Controller Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public uiGenericLogger()
            : base()
        {
            // The parameterless constructor, which the designer calls, turns timestamps on.
            this.Timestamp = true;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public uiGenericLogger(bool timestamp)
            : base()
        {
            this.Timestamp = timestamp;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Message event handler; output messages to log window.
        /// </summary>
        public virtual void LogMessage(Object sender, LogMessageEventArgs e)
        {
            // Once the control is disposed, late messages, including ones queued from other
            // threads, are dropped instead of written.
            if (this.IsDisposed)
                return;

            // InvokeRequired is true when the caller is not on the thread that created the
            // control's handle.
            if (!this.InvokeRequired)
            {
                // Write the message.
                if (Timestamp)
                {
                    // DateTime.ToString() gives the current culture's short date and long time,
                    // then one space; it is appended before iPos is read, so it lies outside the
                    // recoloured range.
                    System.DateTime dtNow = System.DateTime.Now;
                    this.AppendText(dtNow.ToString() + " ");
                }

                // iPos marks where the prefix starts; for example, with 120 characters already
                // shown, "Info: " fills positions 120 to 125, and Select(120, 6) picks exactly
                // those.
                int iPos = this.TextLength;
                // Black is set before appending so the new line does not start in a colour left
                // over from the previous prefix.
                SelectionColor = sC_s_rgb_DefaultColour;
                // The trailing \n ends the line, so each message takes one line unless its own
                // text contains line breaks.
                this.AppendText(sC_s_str_InfoPrefix + e.Message + "\n");
                this.Select(iPos, sC_s_str_InfoPrefix.Length);
                // Colouring comes after the append and affects only the selected prefix;
                // DeselectAll then drops the selection so the next append is not caught in it.
                SelectionColor = sC_s_rgb_InfoColour;
                this.DeselectAll();
            }
            else
            {
                // Off the UI thread, the same handler is queued with BeginInvoke and this call
                // returns without waiting; the queued call checks IsDisposed and InvokeRequired
                // again.
                LogText d = new LogText(this.LogMessage);
                // The queued call receives this control as sender in place of the original sender.
                this.BeginInvoke(d, new object[] { this, e });
            }
        }

        /// <summary>
        /// Error message event handler; output messages to log window.
        /// </summary>
        public virtual void LogError(Object sender, LogMessageEventArgs e)
        {
            if (this.IsDisposed)
                return;

            if (!this.InvokeRequired)
            {
                // Write the message.
                if (Timestamp)
                {
                    System.DateTime dtNow = System.DateTime.Now;
                    this.AppendText(dtNow.ToString() + " ");
                }

                int iPos = this.TextLength;
                SelectionColor = sC_s_rgb_DefaultColour;
                // Same steps as LogMessage with the error prefix in red; the selected length is
                // taken from the same constant that was appended, so exactly the prefix is
                // coloured.
                this.AppendText(sC_s_str_ErrorPrefix + e.Message + "\n");
                this.Select(iPos, sC_s_str_ErrorPrefix.Length);
                SelectionColor = sC_s_rgb_ErrorColour;
                this.DeselectAll();
            }
            else
            {
                LogText d = new LogText(this.LogError);
                this.BeginInvoke(d, new object[] { this, e });
            }
        }

        /// <summary>
        /// Warning message event handler; output messages to log window.
        /// </summary>
        public virtual void LogWarning(Object sender, LogMessageEventArgs e)
        {
            if (this.IsDisposed)
                return;

            if (!this.InvokeRequired)
            {
                // Write the message.
                if (Timestamp)
                {
                    System.DateTime dtNow = System.DateTime.Now;
                    this.AppendText(dtNow.ToString() + " ");
                }

                int iPos = this.TextLength;
                SelectionColor = sC_s_rgb_DefaultColour;
                // Same steps again with the warning prefix in dark orange.
                this.AppendText(sC_s_str_WarningPrefix + e.Message + "\n");
                this.Select(iPos, sC_s_str_WarningPrefix.Length);
                SelectionColor = sC_s_rgb_WarningColour;
                this.DeselectAll();
            }
            else
            {
                LogText d = new LogText(this.LogWarning);
                this.BeginInvoke(d, new object[] { this, e });
            }
        }

        /// <summary>
        /// Debug message event handler.
        /// </summary>
        public virtual void LogDebug(Object sender, LogMessageEventArgs e)
        {
        }
        #endregion // Public Methods

        #region ILogTarget Methods
        /// <summary>
        /// The explicit interface property maps straight onto Control.Enabled, so setting it greys
        /// the control; the handlers above write regardless of it.
        /// </summary>
        bool ILogTarget.Enabled
        {
            get { return this.Enabled; }
            set { this.Enabled = value; }
        }
        #endregion // ILogTarget Methods

        #region Private Delegates
        /// <summary>
        /// Has the same signature as the handlers, so each can wrap itself and be re-posted through
        /// BeginInvoke.
        /// </summary>
        private delegate void LogText(Object sender, LogMessageEventArgs e);
        #endregion // Private Delegates

        #region Private Constants
        /// <summary>
        /// The handlers append and measure these constants directly when writing each line.
        /// </summary>
        private const string sC_s_str_InfoPrefix = "Info: ";
        private const string sC_s_str_ErrorPrefix = "Error: ";
        private const string sC_s_str_WarningPrefix = "Warning: ";
        private const string sC_s_str_DebugPrefix = "Debug: ";
        #endregion // Private Constants

        #region Private Attributes
        /// <summary>
        /// Text prefix for error messages.
        /// </summary>
        private string m_sErrorPrefix = sC_s_str_ErrorPrefix;

        /// <summary>
        /// Text prefix for warning messages.
        /// </summary>
        private string m_sWarningPrefix = sC_s_str_WarningPrefix;

        /// <summary>
        /// Text prefix for debug messages.
        /// </summary>
        private string m_sDebugPrefix = sC_s_str_DebugPrefix;

        /// <summary>
        /// Text colour for error messages.
        /// </summary>
        private System.Drawing.Color m_ErrorColour;

        /// <summary>
        /// Text colour for warning messages.
        /// </summary>
        private System.Drawing.Color m_WarningColour;

        /// <summary>
        /// Text colour for debug messages.
        /// </summary>
        private System.Drawing.Color m_DebugColour;

        /// <summary>
        /// Preference flag indicating whether to add timestamp to log messages.
        /// </summary>
        private bool m_bTimestamp;

        #endregion // Private Attributes
    }

} // LORVIVIO.Base.Logging namespace
