using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Forms.Logging
{
    /// <summary>
    /// Generic log display control (Rich Text)
    /// </summary>
    // This control is basically an implementation of the old FileLoader 
    // editor's RLOG control.  It enables the use of multiple colours to
    // denote error types.
    [DesignerCategory("")]
    [Browsable(true)]
    [Description("Generic log display control (Rich Text)")]
    public class uiGenericLogger : RichTextBox, ILogTarget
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
        /// <summary>
        /// Default text for message prefixes; the Select call below measures these constants, not
        /// the public prefix properties, to colour the prefix.
        /// </summary>
        private const String sC_s_str_InfoPrefix = "Info: ";
        private const String sC_s_str_ErrorPrefix = "Error: ";
        private const String sC_s_str_WarningPrefix = "Warning: ";
        private const String sC_s_str_DebugPrefix = "Debug: ";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Error message prefix text.
        /// </summary>
        [Browsable(true), Category("Message Prefix"), Description("Error message prefix text.")]
        public String ErrorPrefix
        {
            get
            {
                return m_sErrorPrefix;
            }
            set
            {
                m_sErrorPrefix = value;
            }
        }
        
        /// <summary>
        /// Warning message prefix text.
        /// </summary>
        [Browsable(true), Category("Message Prefix"), Description("Warning message prefix text.")]
        public String WarningPrefix
        {
            get
            {
                return m_sWarningPrefix;
            }
            set
            {
                m_sWarningPrefix = value;
            }
        }

        /// <summary>
        /// Debug message prefix text.
        /// </summary>
        [Browsable(true), Category("Message Prefix"), Description("Debug message prefix text.")]
        public String DebugPrefix
        {
            get
            {
                return m_sDebugPrefix;
            }
            set
            {
                m_sDebugPrefix = value;
            }
        }

        /// <summary>
        /// Error message prefix text colour.
        /// </summary>
        [Browsable(true), Category("Colours"), Description("Error message prefix text colour.")]
        public Color ErrorColour
        {
            get
            {
                return m_ErrorColour;
            }
            set
            {
                m_ErrorColour = value;
            }
        }
        /// <summary>
        /// These fixed colours are what the log methods actually apply; the ErrorColour,
        /// WarningColour and DebugColour properties are stored separately and are not read by them.
        /// </summary>
        private Color sC_s_rgb_DefaultColour = Color.Black;
        private Color sC_s_rgb_InfoColour = Color.Blue;
        private Color sC_s_rgb_ErrorColour = Color.Red;
        private Color sC_s_rgb_WarningColour = Color.DarkOrange;
        private Color sC_s_rgb_DebugColour = Color.Blue;

        /// <summary>
        /// Warning message prefix text colour.
        /// </summary>
        [Browsable(true), Category("Colours"), Description("Warning message prefix text colour.")]
        public Color WarningColour 
        { 
            get 
            { 
                return m_WarningColour; 
            }
            set 
            { 
                m_WarningColour = value; 
            }
        }

        /// <summary>
        /// Debug message prefix text colour.
        /// </summary>
        [Browsable(true), Category("Colours"), Description("Debug message prefix text colour.")]
        public Color DebugColour
        {
            get
            {
                return m_DebugColour;
            }
            set
            {
                m_DebugColour = value;
            }
        }

        /// <summary>
        /// Flag indicating whether to timestamp messages.
        /// </summary>
        [Browsable(true), Category("Other"), Description("Flag indicating whether to timestamp messages.")]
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
        /// Read on every log call, so changing it affects only messages added afterwards.
        /// </summary>
        private bool m_bTimestamp;

        /// <summary>
        /// Protected underlying attribute for HasErrors
        /// </summary>
        protected bool m_bHasErrors;

        /// <summary>
        /// Whether log has errors applied to it.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return m_bHasErrors;
            }
            protected internal set
            {
                m_bHasErrors = value;
            }
        }

        /// <summary>
        /// Protected underlying attribute for HasWarnings
        /// </summary>
        protected bool m_bHasWarnings;

        /// <summary>
        /// Whether log has warnings applied to it.
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                return m_bHasWarnings;
            }
            protected internal set
            {
                m_bHasWarnings = value;
            }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor: default (timestamping is on).
        /// </summary>
        public uiGenericLogger()
        {
            // The parameterless constructor turns timestamps on; the designer uses this one.
            Timestamp = true;
        }

        /// <summary>
        /// Constructor: timestamp option
        /// </summary>
        /// <param name="timestamp">True when messages should be timestamped</param>
        public uiGenericLogger(bool timestamp)
        {
            // Lets code create a logger without the timestamp text.
            Timestamp = timestamp;
        }
        #endregion // Constructor

        #region Controller Methods
        /// <summary>
        /// Add message to control (with prefix).
        /// </summary>
        public virtual void LogMessage(Object sender, LogMessageEventArgs e)
        {
            /* stops this fp reentry bug in non debug builds as some uses of this function from the edit 
             * class could be running after the window is disposed of for instances when the editor 
             * is in shutdown. */
            if (this.IsDisposed)
                return;

            // This is such a bad hack.  Why?  Because when one of these controls
            // is placed into a FloatingWindow (from WeifenLuo DockingFramework)
            // this handler gets invoked on the wrong thread and throws an 
            // InvalidCrossThread operation.  I'm not sure how to prevent the
            // problem at the module level as it requires all controls to
            // implement this handler to prevent the exception thrown in their
            // own docking frameworks.
            if (!base.InvokeRequired)
            {
                // The timestamp is written before nOffset is taken, so it stays outside the
                // coloured range and keeps the default colour.
                if ( Timestamp )
                    this.AppendText( DateTime.Now.ToString() + " " );
                // Start of the prefix; for example, with 120 characters already present,
                // characters 120 to 125 (the 6 in "Info: ") are coloured.
                int nOffset = TextLength;
				// Resets the insertion colour so the appended text does not inherit the colour
				// left by the previous coloured prefix.
				SelectionColor = sC_s_rgb_DefaultColour;
                this.AppendText( sC_s_str_InfoPrefix + e.Message + "\n" );
                this.Select( nOffset, sC_s_str_InfoPrefix.Length );
                SelectionColor = sC_s_rgb_InfoColour;
                // Clears the selection so the next append goes to the end and is not coloured as
                // part of this prefix.
                this.DeselectAll();
            }
            else
            {
                // Must invoke to marshall back to the Control's GUI thread
                LogText text = new LogText( LogMessage );
                // BeginInvoke queues the call on the control's UI thread without blocking the
                // logging thread, so messages from other threads are written later, in queue
                // order.
                this.BeginInvoke( text, new object[] { this, e } );
            }
        }

        /// <summary>
        /// Add error message to control (with prefix).
        /// </summary>
        public virtual void LogError(Object sender, LogMessageEventArgs e)
        {
            // See LogMessage handler for comments on why this is here.
            /* stops this fp reentry bug in non debug builds as some uses of this function from the edit 
             * class could be running after the window is disposed of for instances when the editor 
             * is in shutdown. */
            if (this.IsDisposed)
                return;

            // Set before the thread check, so HasErrors is already true on the caller's thread
            // even while the text write is queued.
            HasErrors = true;

            if (!base.InvokeRequired)
            {
                if ( Timestamp )
                    this.AppendText( DateTime.Now.ToString() + " " );
                int nOffset = TextLength;

				SelectionColor = sC_s_rgb_DefaultColour;
                this.AppendText( sC_s_str_ErrorPrefix + e.Message + "\n" );
                this.Select( nOffset, sC_s_str_ErrorPrefix.Length );
                SelectionColor = sC_s_rgb_ErrorColour;
                DeselectAll();
            }
            else
            {
                // Must invoke to marshall back to the Control's GUI thread
                LogText text = new LogText( LogError );
                this.BeginInvoke( text, new object[] { this, e } );
            }
        }

        /// <summary>
        /// Add warning message to control (with prefix).
        /// </summary>
        public virtual void LogWarning(Object sender, LogMessageEventArgs e)
        {
            // See LogMessage handler for comments on why this is here.
            /* stops this fp reentry bug in non debug builds as some uses of this function from the edit 
             * class could be running after the window is disposed of for instances when the editor 
             * is in shutdown. */
            if (this.IsDisposed)
                return;

            // Set before marshalling, like HasErrors in LogError.
            HasWarnings = true;

            if (!base.InvokeRequired)
            {
                if ( Timestamp )
                    this.AppendText( DateTime.Now.ToString() + " " );
                int nOffset = TextLength;

                SelectionColor = sC_s_rgb_DefaultColour;
                this.AppendText( sC_s_str_WarningPrefix + e.Message + "\n" );
                this.Select( nOffset, sC_s_str_WarningPrefix.Length );
                SelectionColor = sC_s_rgb_WarningColour;
                DeselectAll();
            }
            else
            {
                // Must invoke to marshall back to the Control's GUI thread
                LogText text = new LogText( LogWarning );
                this.BeginInvoke( text, new object[] { this, e } );
            }
        }

        /// <summary>
        /// Debug messages are not displayed by this control.
        /// </summary>
        public virtual void LogDebug(Object sender, LogMessageEventArgs e)
        {
        }
        #endregion // Controller Methods

        #region Member Data
        /// <summary>
        /// Error message prefix text
        /// </summary>
        private String m_sErrorPrefix = sC_s_str_ErrorPrefix;

        private String m_sWarningPrefix = sC_s_str_WarningPrefix;

        private String m_sDebugPrefix = sC_s_str_DebugPrefix;

        private Color m_ErrorColour;

        private Color m_WarningColour;

        private Color m_DebugColour;

        /// <summary>
        /// Multi-threaded control logging helper
        /// </summary>
        private delegate void LogText(Object sender, LogMessageEventArgs e);
        #endregion // Member Data

        #region ILogTarget Interface Methods
        /// <summary>
        /// Explicit implementation mapped to the control's own Enabled; disabling it for logging
        /// also disables the text box.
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
        #endregion // ILogTarget Interface Methods
    }

    /// <summary>
    /// ListView Log Display Form
    /// </summary>
    /// <remarks>
    /// Non dockable as the DockWindow controls are not 3D and look out of place on the Lightmap L editor's 
    /// application window.
    /// </remarks>
    [Description("ListView log display form")]
    [Browsable(true)]
    public class LogListBox : MessageListBox, ILogTarget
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

        #region Member Data
        /// <summary>
        /// Separate from the form's Control.Enabled, which this Enabled property hides; only this
        /// flag gates logging.
        /// </summary>
        protected bool m_bEnabled;

        protected bool m_bTimestamp;

        /// <summary>
        /// Whether log has errors applied to it.
        /// </summary>
        protected bool m_bHasErrors;

        /// <summary>
        /// Whether log has warnings applied to it.
        /// </summary>
        protected bool m_bHasWarnings;

        protected System.Windows.Forms.ListViewGroup grpInfo;
        protected System.Windows.Forms.ListViewGroup grpWarn;
        protected System.Windows.Forms.ListViewGroup grpError;
        private System.Windows.Forms.ImageList imageList;
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.ListViewGroup grpDebug;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Whether this logger is enabled.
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
        /// Whether this logger is to output timestamps.
        /// </summary>
        public bool Timestamp
        {
            // The setter discards the value, so timestamps are always on; each row writes the time
            // regardless.
            get
            {
                return m_bTimestamp;
            }
            set
            {
            }
        }

        /// <summary>
        /// Whether log has errors applied to it.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return m_bHasErrors;
            }
            protected internal set
            {
                m_bHasErrors = value;
            }
        }

        /// <summary>
        /// Whether log has warnings applied to it.
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                return m_bHasWarnings;
            }
            protected internal set
            {
                m_bHasWarnings = value;
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public LogListBox()
        {
            InitializeComponent();

            Resize += new EventHandler(LogListBox_Resize);
            Shown += new EventHandler(LogListBox_Shown);

            // Fields are set directly here; the HasErrors and HasWarnings setters are used for the
            // rest.
            m_bTimestamp = true;
            m_bEnabled = true;
            HasErrors = false;
            HasWarnings = false;

            grpInfo = new ListViewGroup("Info");
            grpWarn = new ListViewGroup("Warn");
            grpError = new ListViewGroup("Error");
            grpDebug = new ListViewGroup("Debug");

            // Order matters: the Log methods rely on these indices (0 error, 1 warning, 2
            // information, 3 application).
            imageList.Images.Add(System.Drawing.SystemIcons.Error);
            imageList.Images.Add(System.Drawing.SystemIcons.Warning);
            imageList.Images.Add(System.Drawing.SystemIcons.Information);
            imageList.Images.Add(System.Drawing.SystemIcons.Application);

            lvMessages.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvMessages.Columns.Add("Timestamp");
            lvMessages.Columns.Add("Class");
            lvMessages.Columns.Add("Message");

            // Subscribes to the static Log events until the form is disposed. LogDebug is not
            // subscribed and only runs when called directly.
            Disposed += new EventHandler(LogListBox_Disposed);
            LORVIVIO.Base.Logging.Log.LogMessage += new EventHandler<LogMessageEventArgs>( LogMessage );
            LORVIVIO.Base.Logging.Log.LogWarning += new EventHandler<LogMessageEventArgs>( LogWarning );
            LORVIVIO.Base.Logging.Log.LogError += new EventHandler<LogMessageEventArgs>( LogError );
        }

        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Log a message to the MessageListBox.
        /// </summary>
        public virtual void LogMessage(Object sender, LogMessageEventArgs e)
        {
            if ( !Enabled )
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<LogMessageEventArgs>(LogMessage), sender, e);
                return;
            }

            ListViewItem lvi = new ListViewItem(grpInfo);
            
            // Index 2 is the Information icon added in the constructor.
            lvi.ImageIndex = 2; // Info
            lvi.Text = System.DateTime.Now.ToString();
            lvi.SubItems.Add("Info");
            lvi.SubItems.Add(e.Message);
            lvMessages.Items.Add(lvi);
        }
        
        /// <summary>
        /// Log a warning message to the MessageListBox.
        /// </summary>
        public virtual void LogWarning(Object sender, LogMessageEventArgs e)
        {
            if ( !Enabled )
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<LogMessageEventArgs>(LogWarning), sender, e);
                return;
            }

            HasWarnings = true;

            ListViewItem lvi = new ListViewItem(grpWarn);
            lvi.ImageIndex = 1; // Warning
            // Needed so the coloured class sub-item keeps its own colour instead of the row style.
            lvi.UseItemStyleForSubItems = false;
            ListViewItem.ListViewSubItem SubItem = new ListViewItem.ListViewSubItem(lvi, "Warn", Color.Orange, lvMessages.BackColor, lvMessages.Font);

            lvi.Text = System.DateTime.Now.ToString();
            lvi.SubItems.Add(SubItem);
            lvi.SubItems.Add(e.Message);
            lvMessages.Items.Add(lvi);
        }

        /// <summary>
        /// Log an error message to the MessageListBox.
        /// </summary>
        public virtual void LogError(Object sender, LogMessageEventArgs e)
        {
            if ( !Enabled )
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<LogMessageEventArgs>(LogError), sender, e);
                return;
            }

            HasErrors = true;

            // Error rows are placed in the warning group object, like warning rows.
            ListViewItem lvi = new ListViewItem(grpWarn);
            lvi.ImageIndex = 0;
            ListViewItem.ListViewSubItem SubItem = new ListViewItem.ListViewSubItem(lvi, "Error", Color.Red, lvMessages.BackColor, lvMessages.Font);

            lvi.UseItemStyleForSubItems = false;
            lvi.Text = System.DateTime.Now.ToString();
            lvi.SubItems.Add(SubItem);
            lvi.SubItems.Add(e.Message);
            lvMessages.Items.Add(lvi);
        }

        /// <summary>
        /// Log an debug message to the MessageListBox.
        /// </summary>
        public virtual void LogDebug(Object sender, LogMessageEventArgs e)
        {
            if (!Enabled)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<LogMessageEventArgs>(LogDebug), sender, e);
                return;
            }

            // Debug messages also set HasWarnings.
            HasWarnings = true;

            ListViewItem lvi = new ListViewItem(grpWarn);
            lvi.ImageIndex = 3;
            ListViewItem.ListViewSubItem SubItem = new ListViewItem.ListViewSubItem(lvi, "Debug", Color.Blue, lvMessages.BackColor, lvMessages.Font);

            lvi.UseItemStyleForSubItems = false;
            lvi.Text = System.DateTime.Now.ToString();
            lvi.SubItems.Add(SubItem);
            lvi.SubItems.Add(e.Message);
            lvMessages.Items.Add(lvi);
        }
        #endregion // Controller Methods

        #region Private Methods
        private void LogListBox_Disposed(object sender, EventArgs e)
        {
            LORVIVIO.Base.Logging.Log.LogMessage -= new EventHandler<LogMessageEventArgs>( LogMessage );
            LORVIVIO.Base.Logging.Log.LogWarning -= new EventHandler<LogMessageEventArgs>( LogWarning );
            LORVIVIO.Base.Logging.Log.LogError -= new EventHandler<LogMessageEventArgs>( LogError );
        }

        private void LogListBox_Resize(object sender, EventArgs e)
        {
            int columnWidth = 0;
            // Sums every column except the last, so the last takes the rest; for example, a
            // 600-pixel client area with 130 and 70 wide columns gives the message column 400.
            for (int i = 0; i < lvMessages.Columns.Count - 1; ++i)
            {
                columnWidth += lvMessages.Columns[i].Width;
            }

            // Make the last column much wider.
            lvMessages.Columns[lvMessages.Columns.Count - 1].Width = lvMessages.ClientSize.Width - columnWidth;
        }

        private void LogListBox_Shown(object sender, EventArgs e)
        {
            // Fits the timestamp column to its content first, then recomputes the message column
            // from the new width.
            lvMessages.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            LogListBox_Resize(this, EventArgs.Empty);
        }
        #endregion // Private Methods

        #region Component Designer generated code
        /// <summary>
        /// Private member routine: Init components
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // lvMessages
            // 
            this.lvMessages.SmallImageList = this.imageList;
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // LogListBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(613, 414);
            this.Name = "LogListBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);

        }
        #endregion // Component Designer generated code
    } // LogListBox class
} // LORVIVIO.Base.Forms.Logging namespace
