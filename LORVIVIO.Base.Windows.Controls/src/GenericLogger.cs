/*
 * Shows log messages in a read-only WPF rich text box, each as a coloured level label followed by
 * the message text. Messages arrive through the ILogTarget contract: Connect attaches the control
 * to a log, the log calls ProcessMessages, and that routes each message by level to one of the
 * private handlers. Each handler checks whether it is running on the control's dispatcher thread
 * and, if not, reposts itself there with BeginInvoke, so the document is only changed on that
 * thread. All text is appended to the single paragraph built by Initialise, which LogClear
 * empties. ApplicationLogger attaches itself to the static log and recolours the text for a
 * transparent background.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using LORVIVIO.Base.Logging;
using System.ComponentModel;

namespace LORVIVIO.Base.Windows.Controls
{
    /// <summary>
    /// .NET logging control.
    /// </summary>
    [System.Obsolete]
    public class GenericLogger : RichTextBox, ILogTarget
    {
        #region Constants
        private const String sC_s_str_InfoPrefix = "Info: ";
        private const String sC_s_str_ErrorPrefix = "Error: ";
        private const String sC_s_str_WarningPrefix = "Warning: ";
        private const String sC_s_str_DebugPrefix = "Debug: ";
        #endregion // Constants

        #region Private Data
        /// <summary>
        /// Only the Color of these brushes is read; Initialise copies each one into the matching
        /// m_*Colour field that the colour properties expose.
        /// </summary>
        private SolidColorBrush sC_s_rgb_DefaultColour = Brushes.Black;
        private SolidColorBrush sC_s_rgb_InfoColour = Brushes.Blue;
        private SolidColorBrush sC_s_rgb_ErrorColour = Brushes.Red;
        private SolidColorBrush sC_s_rgb_WarningColour = Brushes.DarkOrange;
        private SolidColorBrush sC_s_rgb_DebugColour = Brushes.Blue;

        private String m_sErrorPrefix = "Error: ";
        private String m_sWarningPrefix = "Warning: ";
        private String m_sDebugPrefix = "Debug: ";

        /// <summary>
        /// Handlers build a fresh brush from these values for every message, so a changed colour
        /// only affects messages written afterwards, and label runs already shown keep their old
        /// brush.
        /// </summary>
        private Color m_DefaultColour;
        private Color m_InfoColour;
        private Color m_ErrorColour;
        private Color m_WarningColour;
        private Color m_DebugColour;
        private bool m_bEnabled;
        private bool m_bTimestamp;
        /// <summary>
        /// Set true by the error and warning handlers respectively; nothing in this class resets
        /// them, LogClear included.
        /// </summary>
        protected bool m_bHasErrors;
        protected bool m_bHasWarnings;

        /// <summary>
        /// The document's only block; every handler appends to its Inlines and ends each message
        /// with a newline instead of starting a new paragraph.
        /// </summary>
        private Paragraph paragraph;
        #endregion // Private Data

        #region Properties
        [Category("Message Prefix"),
        Browsable(true),
        Description("Error message prefix text.")]
        public String ErrorPrefix
        {
            get { return m_sErrorPrefix; }
            set { m_sErrorPrefix = value; }
        }

        [Category("Message Prefix"),
        Browsable(true),
        Description("Warning message prefix text.")]
        public String WarningPrefix
        {
            get { return m_sWarningPrefix; }
            set { m_sWarningPrefix = value; }
        }

        [Category("Message Prefix"),
        Browsable(true),
        Description("Debug message prefix text.")]
        public String DebugPrefix
        {
            get { return m_sDebugPrefix; }
            set { m_sDebugPrefix = value; }
        }

        [Category("Colours"),
        Browsable(true),
        Description("Default message text colour.")]
        public Color DefaultColour
        {
            get { return (this.m_DefaultColour); }
            set { this.m_DefaultColour = value; }
        }

        [Category("Colours"),
        Browsable(true),
        Description("Info message prefix text colour.")]
        public Color InfoColour
        {
            get { return (this.m_InfoColour); }
            set { this.m_InfoColour = value; }
        }

        [Category("Colours"),
        Browsable(true),
        Description("Error message prefix text colour.")]
        public Color ErrorColour
        {
            get { return (this.m_ErrorColour); }
            set { this.m_ErrorColour = value; }
        }

        [Category("Colours"),
        Browsable(true),
        Description("Warning message prefix text colour.")]
        public Color WarningColour
        {
            get { return (this.m_WarningColour); }
            set { this.m_WarningColour = value; }
        }

        [Category("Colours"),
        Browsable(true),
        Description("Debug message prefix text colour.")]
        public Color DebugColour
        {
            get { return (this.m_DebugColour); }
            set { this.m_DebugColour = value; }
        }

        [Category("Other"),
        Browsable(true),
        Description("Flag indicating whether we are receiving log messages.")]
        public bool Enabled
        {
            get { return (this.m_bEnabled); }
            set { this.m_bEnabled = value; }
        }

        [Category("Other"),
        Browsable(true),
        Description("Flag indicating whether to timestamp messages.")]
        public bool Timestamp
        {
            get { return (this.m_bTimestamp); }
            set { this.m_bTimestamp = value; }
        }

        public bool HasErrors
        {
            get { return (this.m_bHasErrors); }
            protected internal set { this.m_bHasErrors = value; }
        }
        public bool HasWarnings
        {
            get { return (this.m_bHasWarnings); }
            protected internal set { this.m_bHasWarnings = value; }
        }
        public bool HasProfiling
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Controller Methods
        public GenericLogger()
        {
            Initialise(true);
        }

        /// <summary>
        /// Passing false turns off the date-and-time text before each message; the parameterless
        /// constructor turns it on.
        /// </summary>
        public GenericLogger(bool timestamp)
        {
            Initialise(timestamp);
        }
        #endregion // Controller Methods

        #region Connection Methods
        /// <summary>
        /// Attaches this logger to the log as a target; its messages then arrive through
        /// ProcessMessages. Attaching twice to the same log has no further effect.
        /// </summary>
        public void Connect(ILog log)
        {
            log.AttachTarget(this);
        }

        /// <summary>
        /// Detaches this logger from the log.
        /// </summary>
        public void Disconnect(ILog log)
        {
            log.DetachTarget(this);
        }

        public void DisconnectAll()
        {
        }
        #endregion // Connection Methods

        #region ILogTarget Message Contract
        public LogLevel? LogLevelOverride { get; set; }
        public bool ShowContext { get; set; }
        public void Flush() { }
        public void Shutdown() { }

        /// <summary>
        /// Shows each message with the handler of its level, as the log events do.
        /// </summary>
        public void ProcessMessages(params LORVIVIO.Base.Logging.Model.LogMessage[] messages)
        {
            foreach (LORVIVIO.Base.Logging.Model.LogMessage message in messages)
            {
                // Context is carried in the event args, but the handlers only write e.Message.
                LogMessageEventArgs e = new LogMessageEventArgs(message.Level, message.Context, message.Message);
                // Levels are compared as ordered values: anything at or below Error goes to the
                // error handler, Profile is shown the same way as Info, and a level that matches
                // no branch produces no output.
                if (message.Level <= LogLevel.Error)
                    LogError(this, e);
                else if (message.Level == LogLevel.Warning)
                    LogWarning(this, e);
                else if (message.Level == LogLevel.Debug)
                    LogDebug(this, e);
                else if (message.Level == LogLevel.Info || message.Level == LogLevel.Profile)
                    LogMessage(this, e);
            }
        }
        #endregion // ILogTarget Message Contract

        #region Logging Methods
        public virtual void LogClear(object sender, LogMessageEventArgs e)
        {
            // Called from another thread, it reposts itself to the dispatcher with the same
            // arguments, so the clear runs after any messages already queued ahead of it at Normal
            // priority.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                this.paragraph.Inlines.Clear();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandler<LogMessageEventArgs>(this.LogClear), sender, e);
            }
        }
        #endregion // Logging Methods

        #region Private Methods
        private void Initialise(bool timestamp)
        {
            // Set through the property. The colour fields below are then filled from the default
            // brushes, and a derived constructor can change them afterwards because it runs after
            // this base setup.
            Timestamp = timestamp;
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Undo is off, so text appended by the handlers builds no undo history.
            this.IsUndoEnabled = false;
            // Read-only with a visible caret lets the user select and copy log text without
            // editing it.
            this.IsReadOnly = true;
            this.IsReadOnlyCaretVisible = true;
            this.AcceptsReturn = false;

            this.paragraph = new Paragraph();
            // The RichTextBox starts with an empty paragraph of its own; clearing the blocks first
            // leaves the log paragraph as the only one.
            this.Document.Blocks.Clear();
            this.Document.Blocks.Add(this.paragraph);
            m_DefaultColour = sC_s_rgb_DefaultColour.Color;
            m_InfoColour = sC_s_rgb_InfoColour.Color;
            m_ErrorColour = sC_s_rgb_ErrorColour.Color;
            m_WarningColour = sC_s_rgb_WarningColour.Color;
            m_DebugColour = sC_s_rgb_DebugColour.Color;
        }
        #endregion // Private Methods

        #region Event Handlers
        private void LogMessage(object sender, LogMessageEventArgs e)
        {
            // Off the UI thread, BeginInvoke queues this same method with the same sender and args
            // and returns at once; the queued call then passes this check and writes the text. The
            // timestamp is therefore taken when the UI thread runs the call, not when the message
            // was sent.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                // The paragraph foreground colours every run without its own brush, so this
                // recolours all earlier message text in the paragraph as well, while the label
                // runs keep their own colours.
                this.paragraph.Foreground = new SolidColorBrush(m_DefaultColour);
                if (this.Timestamp)
                    this.paragraph.Inlines.Add(DateTime.Now.ToString() + " ");
                // The label ends in a tab so the message text starts at the next tab stop; unlike
                // the error, warning and debug labels, this one is not wrapped in Bold.
                Run r = new Run("Info: \t");
                r.Foreground = new SolidColorBrush(m_InfoColour);
                this.paragraph.Inlines.Add(r);
                this.paragraph.Inlines.Add(e.Message + Environment.NewLine);
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new EventHandler<LogMessageEventArgs>(LogMessage),
                    sender, e);
            }
        }

        /// <summary>
        /// Debug.Assert(false, ...) reports its message in debug builds; in release builds calls to
        /// Debug are compiled out and this does nothing.
        /// </summary>
        private void LogProfile(object sender, LogMessageEventArgs e)
        {
            System.Diagnostics.Debug.Assert(false, "Profiling not supported in this ILogTarget.  Use Universal Log instead.");
        }

        private void LogError(object sender, LogMessageEventArgs e)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                this.paragraph.Foreground = new SolidColorBrush(m_DefaultColour);
                if (this.Timestamp)
                    this.paragraph.Inlines.Add(DateTime.Now.ToString() + " ");
                // Set only when the message is actually written on the UI thread, so straight
                // after a cross-thread call HasErrors can still read false until the queued call
                // has run.
                m_bHasErrors = true;
                Run r = new Run("Error: \t");
                r.Foreground = new SolidColorBrush(m_ErrorColour);
                this.paragraph.Inlines.Add(new Bold(r));
                this.paragraph.Inlines.Add(e.Message + Environment.NewLine);
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new EventHandler<LogMessageEventArgs>(LogError),
                    sender, e);
            }
        }

        private void LogWarning(object sender, LogMessageEventArgs e)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                this.paragraph.Foreground = new SolidColorBrush(m_DefaultColour);
                if (this.Timestamp)
                    this.paragraph.Inlines.Add(DateTime.Now.ToString() + " ");
                // As with errors, this flag changes only once the message is written on the UI
                // thread.
                m_bHasWarnings = true;
                Run r = new Run("Warning: \t");
                r.Foreground = new SolidColorBrush(m_WarningColour);
                this.paragraph.Inlines.Add(new Bold(r));
                this.paragraph.Inlines.Add(e.Message + Environment.NewLine);
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new EventHandler<LogMessageEventArgs>(LogWarning),
                    sender, e);
            }
        }

        /// <summary>
        /// Same steps as LogError, but it sets no flag.
        /// </summary>
        private void LogDebug(object sender, LogMessageEventArgs e)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                this.paragraph.Foreground = new SolidColorBrush(m_DefaultColour);
                if (this.Timestamp)
                    this.paragraph.Inlines.Add(DateTime.Now.ToString() + " ");
                Run r = new Run("Debug: \t");
                r.Foreground = new SolidColorBrush(m_DebugColour);
                this.paragraph.Inlines.Add(new Bold(r));
                this.paragraph.Inlines.Add(e.Message + Environment.NewLine);
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new EventHandler<LogMessageEventArgs>(LogDebug),
                    sender, e);
            }
        }
        #endregion // Event Handlers
    }

    /// <summary>
    /// The Obsolete attribute makes the compiler warn wherever either class is used.
    /// </summary>
    [System.Obsolete]
    public class ApplicationLogger : GenericLogger
    {
        public ApplicationLogger()
            : base() 
        {
            // Connecting in the constructor means every instance receives messages from the static
            // log as soon as it is created.
            Connect(Log.StaticLog);
            this.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            // These replace the black and blue defaults that Initialise has already set in the
            // base constructor; the error and warning colours keep those defaults.
            this.DefaultColour = System.Windows.Media.Colors.White;
            this.InfoColour = System.Windows.Media.Colors.SkyBlue;
            // Color is a struct, so this copies the current value; setting InfoColour later does
            // not change DebugColour.
            this.DebugColour = this.InfoColour;
        }
    }
}
