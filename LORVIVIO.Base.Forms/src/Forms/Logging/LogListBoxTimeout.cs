/*
 * Shows log messages in the inherited lvMessages list view of a top-most form, one row per message
 * holding the time, a level label and the text, with an icon from a private image list. Messages
 * arrive two ways: the constructor subscribes LogMessage, LogWarning and LogError to the static
 * Log events, and ProcessMessages passes batches to LogTargetMessages.Dispatch together with all
 * four handlers. Each handler drops its message while Enabled is false, and re-posts itself onto
 * the UI thread when it is called from another thread. The last column is stretched to fill the
 * remaining width on every resize and on first show. A mouse press in the list freezes the
 * inherited btnClose countdown.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Forms.Logging
{
    /// <summary>
    /// Tight ListView log display
    /// </summary>
    [Description("ListView log display form (with timeout)")]
    [Browsable( true )]
    public class LogListBoxTimeout : MessageListBoxTimeout, ILogTarget
    {
        #region ILogTarget Message Contract
        public LORVIVIO.Base.Logging.LogLevel? LogLevelOverride { get; set; }
        public bool ShowContext { get; set; }
        /// <summary>
        /// Both do nothing here, because each handler adds its row as soon as it runs on the UI
        /// thread.
        /// </summary>
        public void Flush() { }
        public void Shutdown() { }
        public void ProcessMessages(params LORVIVIO.Base.Logging.Model.LogMessage[] messages)
        {
            // The dispatcher gets this target and all four handlers, so it is the only route by
            // which LogDebug is reached; the static Log subscriptions cover just the other three.
            LORVIVIO.Base.Forms.Logging.LogTargetMessages.Dispatch(this, messages, LogMessage, LogWarning, LogError, LogDebug);
        }
        #endregion // ILogTarget Message Contract

        #region Class Members
        /// <summary>
        /// All four handlers check m_bEnabled first, so while it is false messages are discarded,
        /// not queued.
        /// </summary>
        protected bool m_bEnabled;
        protected bool m_bTimestamp;
        protected bool m_bHasErrors;
        protected bool m_bHasWarnings;

        protected ListViewGroup grpInfo;
        protected ListViewGroup grpWarn;
        protected ListViewGroup grpError;
        #endregion // Class Members

        #region Controls
        private ImageList imageList;
        private System.ComponentModel.IContainer components;
        #endregion // Controls

        #region Properties, Event Handlers
        protected ListViewGroup grpDebug;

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

        public bool Timestamp
        {
            get
            {
                return m_bTimestamp;
            }
            set
            {
            }
        }

        /// <summary>
        /// LogError sets this to true and nothing in this class clears it, so it stays true once
        /// any error has been shown.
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
        /// LogWarning and LogDebug set this to true, and this class never resets it.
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
        #endregion // Properties, Event Handlers

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public LogListBoxTimeout( )
            : base( )
        {
            // InitializeComponent creates imageList, so it must run before the image additions
            // below.
            InitializeComponent( );
            Resize += new EventHandler( LogListBox_Resize );
            Shown += new EventHandler( LogListBox_Shown );

            m_bTimestamp = true;
            m_bEnabled = true;
            HasErrors = false;
            HasWarnings = false;

            // info group
            grpInfo = new ListViewGroup( "Info" );

            // warning group
            grpWarn = new ListViewGroup( "Warn" );

            // error group
            grpError = new ListViewGroup( "Error" );

            grpDebug = new ListViewGroup( "Debug" );

            // image list
            imageList.Images.Add( SystemIcons.Error );
            // The order of these additions fixes the ImageIndex values the handlers use: error 0,
            // warning 1, information 2, application 3 (the application icon is used for debug
            // rows).
            imageList.Images.Add( SystemIcons.Warning );
            imageList.Images.Add( SystemIcons.Information );
            imageList.Images.Add( SystemIcons.Application );

            // List view
            lvMessages.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            // Timestamp becomes column 0 through item.Text, and the two sub-items each handler
            // adds fill Class and Message in that order.
            lvMessages.Columns.Add( "Timestamp" );
            lvMessages.Columns.Add( "Class" );
            lvMessages.Columns.Add( "Message" );

            // Log events
            Log.LogMessage += new EventHandler<LogMessageEventArgs>( LogMessage );
            // LogListBox_Disposed removes these three subscriptions, so the static Log holds no
            // reference to a disposed window.
            Log.LogWarning += new EventHandler<LogMessageEventArgs>( LogWarning );
            Log.LogError += new EventHandler<LogMessageEventArgs>( LogError );
            Disposed += new EventHandler( LogListBox_Disposed );
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Start timer
        /// </summary>
        public void StartTimeout( )
        {
            // This starts the countdown on the inherited btnClose; lvMessages_MouseDown calls
            // Freeze on the same object.
            btnClose.Start( );
        }

        /// <summary>
        /// Information status callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void LogMessage( object sender, LogMessageEventArgs e )
        {
            // This check comes before the thread check, so a disabled window posts nothing to the
            // UI thread.
            if ( false == Enabled )
                return;

            if ( InvokeRequired )
            {
                // BeginInvoke queues this same handler on the UI thread and returns without
                // waiting. The queued call passes InvokeRequired and builds the row, so
                // DateTime.Now is read when the row is built, not when the message was raised.
                BeginInvoke( new EventHandler<LogMessageEventArgs>( LogMessage ), sender, e );
                return;
            }

            ListViewItem item = new ListViewItem( grpInfo );
            item.ImageIndex = 2;
            item.Text = DateTime.Now.ToString( );
            item.SubItems.Add( "Info" );
            item.SubItems.Add( e.Message );

            lvMessages.Items.Add( item );
        }

        /// <summary>
        /// Warning status callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void LogWarning( object sender, LogMessageEventArgs e )
        {
            if ( false == Enabled )
                return;

            if ( InvokeRequired )
            {
                BeginInvoke( new EventHandler<LogMessageEventArgs>( LogWarning ), sender, e );
                return;
            }

            HasWarnings = true;

            ListViewItem item = new ListViewItem( grpWarn );
            item.ImageIndex = 1;
            // Without this, the item's own style would apply to every sub-item and the orange
            // colour on the "Warn" cell would not show.
            item.UseItemStyleForSubItems = false;

            ListViewItem.ListViewSubItem styledSubItem = 
                new ListViewItem.ListViewSubItem( item, "Warn", Color.Orange, lvMessages.BackColor, lvMessages.Font );
            item.Text = DateTime.Now.ToString( );
            item.SubItems.Add( styledSubItem );
            item.SubItems.Add( e.Message );

            lvMessages.Items.Add( item );
		}

        /// <summary>
        /// Error status callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void LogError( object sender, LogMessageEventArgs e )
        {
            if ( false == Enabled )
                return;

            if ( InvokeRequired )
            {
                BeginInvoke( new EventHandler<LogMessageEventArgs>( LogError ), sender, e );
                return;
            }

            HasErrors = true;

            ListViewItem item = new ListViewItem( grpWarn );
            item.ImageIndex = 0;
            ListViewItem.ListViewSubItem styledSubItem =
                new ListViewItem.ListViewSubItem( item, "Error", Color.Red, lvMessages.BackColor, lvMessages.Font );
            // This must be false before the row is displayed, or the red colour on the "Error"
            // cell would be ignored.
            item.UseItemStyleForSubItems = false;
            item.Text = DateTime.Now.ToString( );
            item.SubItems.Add( styledSubItem );
            item.SubItems.Add( e.Message );

            lvMessages.Items.Add( item );
    	}

        public virtual void LogDebug( object sender, LogMessageEventArgs e )
        {
            if ( false == Enabled )
                return;

            if ( InvokeRequired )
            {
                BeginInvoke( new EventHandler<LogMessageEventArgs>( LogDebug ), sender, e );
                return;
            }

            HasWarnings = true;

            ListViewItem item = new ListViewItem( grpWarn );
            item.ImageIndex = 3;
            ListViewItem.ListViewSubItem styledSubItem =
                new ListViewItem.ListViewSubItem( item, "Debug", Color.Blue, lvMessages.BackColor, lvMessages.Font );
            item.UseItemStyleForSubItems = false;
            item.Text = DateTime.Now.ToString( );
            item.SubItems.Add( styledSubItem );
            item.SubItems.Add( e.Message );

            lvMessages.Items.Add( item );
        }

        /// <summary>
        /// Delegate to resize column.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogListBox_Resize( object sender, EventArgs e )
        {
            // The loop sums the widths of every column except the last, and the last column gets
            // the rest of the client width. For example, a client width of 600 with columns of 130
            // and 70 gives the Message column 400.
            int combinedWidth = 0;
            for( int i = 0; i < lvMessages.Columns.Count - 1; ++i )
            {
                combinedWidth += lvMessages.Columns[i].Width;
            }

            lvMessages.Columns[lvMessages.Columns.Count - 1].Width =
                lvMessages.ClientSize.Width - combinedWidth;
        }

        /// <summary>
        /// Delegate for auto-size of column widths.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogListBox_Shown( object sender, EventArgs e )
        {
            // This sizes the timestamp column to its content, then refits Message so that the
            // three columns together still span the client width.
            lvMessages.Columns[0].AutoResize( ColumnHeaderAutoResizeStyle.ColumnContent );
            LogListBox_Resize( this, EventArgs.Empty );
        }

        /// <summary>
        /// Detaches the log handlers when the window is disposed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogListBox_Disposed( object sender, EventArgs e )
        {
            // A newly created delegate can remove the one added in the constructor, because
            // delegate equality compares both the target and the method.
            Log.LogMessage -= new EventHandler<LogMessageEventArgs>( LogMessage );
            Log.LogWarning -= new EventHandler<LogMessageEventArgs>( LogWarning );
            Log.LogError -= new EventHandler<LogMessageEventArgs>( LogError );
        }
        #endregion // Public Methods

        #region Private Methods
        #region InitializeComponent
        /// <summary>
        /// The image list is created with the components container as its owner, and lvMessages
        /// uses it as its small-icon list.
        /// </summary>
        private void InitializeComponent( )
        {
            this.components = new System.ComponentModel.Container();
            this.imageList = new ImageList(components);
            this.SuspendLayout();

            // lvMessage
            this.lvMessages.SmallImageList = imageList;
            this.lvMessages.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvMessages_MouseDown);

            //imageList
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;

            //this
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.ClientSize = new System.Drawing.Size(613, 414);
            this.Name = "LogListBoxTimeout";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion // InitializeComponent
        #endregion // Private Methods

        #region Window Event Handlers
        /// <summary>
        /// Any mouse press in the list calls btnClose.Freeze and then logs a warning that tells the
        /// user to click Close.
        /// </summary>
        private void lvMessages_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            btnClose.Freeze();
            Log.Log__Warning("Freezing log display due to user interaction.  Click Close to exit.");
        }
        #endregion // Window Event Handlers
    }
}
