/*
 * Shows a table of the threads held by a cThreadPool, refreshed about every two seconds.
 * SetThreadPool starts it by storing the pool, setting Monitoring and queuing Run on that same
 * pool, so the monitor holds one pool thread while it runs. Run loops while Monitoring is true,
 * and each UpdateView marshals itself to the UI thread to rebuild the rows. Dispose clears
 * Monitoring, which ends the loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace LORVIVIO.Base.Threading
{

    #region uiThreadPoolView
    public class uiThreadPoolView : UserControl
    {
        #region Constants
        /// <summary>
        /// Milliseconds slept between refreshes, so rows can be up to two seconds old.
        /// </summary>
        private const int INTERVAL = 2000;
        #endregion // Constants

        #region Properties
        public cThreadPool ThreadPool
        {
            get { return (m_ThreadPool); }
            private set { m_ThreadPool = value; }
        }

        public bool Interval
        {
            get { return (m_nInterval); }
            set { m_nInterval = value; }
        }

        public bool Monitoring
        {
            get { return (m_bMonitoring); }
            set { m_bMonitoring = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        public uiThreadPoolView()
        {
            InitializeComponent();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public void SetThreadPool(cThreadPool pool)
        {
            ThreadPool = pool;
            // Monitoring must be true before the work item is queued, or Run could test it first
            // and return without a single refresh.
            Monitoring = true;
            // The string is the state handed to Run, which uses it as the worker thread's name.
            ThreadPool.QueueWorkItem(Run, "RsBaseForms_uiThreadPoolView");
        }
        #endregion // Controller Methods

        #region Private Methods
        private Object Run(Object stateInfo)
        {
            Thread.CurrentThread.Name = (string)stateInfo;
            // The loop only notices Monitoring turning false at its next check, which can be up to
            // INTERVAL milliseconds after Dispose clears it.
            while (Monitoring)
            {
                UpdateView();
                Thread.Sleep(INTERVAL);
            }
            return (true);
        }

        private void UpdateView()
        {
            // Called from the worker, this posts itself to the UI thread and returns, so the
            // worker never waits for the list to redraw.
            if (lstThreads.InvokeRequired)
            {
                lstThreads.BeginInvoke((UpdateViewDelegate)UpdateView);
                return;
            }

            // Each refresh discards every row and rebuilds it, so any row selection is lost every
            // two seconds.
            lstThreads.Items.Clear();
            lstThreads.BeginUpdate();
            // One row per key of ThreadPool.Threads, each a fresh snapshot of that thread's state.
            foreach (Thread thread in ThreadPool.Threads.Keys)
            #region Thread Loop
            {
                lstThreads.Items.Add(new uiThreadListViewItem(thread));
            }
            #endregion // Thread Loop
            lstThreads.EndUpdate();
        }
        #endregion // Private Methods

        #region Private Delegates
        private delegate void UpdateViewDelegate();
        #endregion // Private Delegates

        #region Private Variables
        private cThreadPool m_ThreadPool;

        private bool m_nInterval;

        private bool m_bMonitoring;
        #endregion // Private Variables

        #region Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing Monitoring lets Run's loop end and frees the pool thread it occupies.
                Monitoring = false;
            }
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstThreads = new System.Windows.Forms.ListView();
            this.hdrID = new System.Windows.Forms.ColumnHeader();
            this.hdrName = new System.Windows.Forms.ColumnHeader();
            this.hdrBackground = new System.Windows.Forms.ColumnHeader();
            this.hdrAlive = new System.Windows.Forms.ColumnHeader();
            this.hdrPriority = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // lstThreads
            // 
            this.lstThreads.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.hdrID,
            this.hdrName,
            this.hdrBackground,
            this.hdrAlive,
            this.hdrPriority});
            this.lstThreads.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstThreads.FullRowSelect = true;
            this.lstThreads.Location = new System.Drawing.Point(0, 0);
            this.lstThreads.Name = "lstThreads";
            this.lstThreads.Size = new System.Drawing.Size(509, 150);
            this.lstThreads.TabIndex = 1;
            this.lstThreads.UseCompatibleStateImageBehavior = false;
            this.lstThreads.View = System.Windows.Forms.View.Details;
            // 
            // hdrID
            // 
            this.hdrID.Text = "ID";
            // 
            // hdrName
            // 
            this.hdrName.Text = "Name";
            this.hdrName.Width = 160;
            // 
            // hdrBackground
            // 
            this.hdrBackground.Text = "Background";
            this.hdrBackground.Width = 81;
            // 
            // hdrAlive
            // 
            this.hdrAlive.Text = "Alive";
            // 
            // hdrPriority
            // 
            this.hdrPriority.Text = "Priority";
            this.hdrPriority.Width = 100;
            // 
            // uiThreadPoolView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lstThreads);
            this.Name = "uiThreadPoolView";
            this.Size = new System.Drawing.Size(509, 150);
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.ListView lstThreads;
        private System.Windows.Forms.ColumnHeader hdrID;
        private System.Windows.Forms.ColumnHeader hdrName;
        private System.Windows.Forms.ColumnHeader hdrBackground;
        private System.Windows.Forms.ColumnHeader hdrPriority;
        private System.Windows.Forms.ColumnHeader hdrAlive;
    }
    #endregion // uiThreadPoolView

    #region uiThreadListViewItem
    internal class uiThreadListViewItem : ListViewItem
    {
        #region Constants
        /// <summary>
        /// Sub-item indexes, where index 0 is the item's own Text; the order matches the five
        /// headers added to lstThreads.
        /// </summary>
        private const int c_nID = 0;
        private const int c_nName = 1;
        private const int c_nBackground = 2;
        private const int c_nAlive = 3;
        private const int c_nPriority = 4;
        #endregion // Constants

        #region Properties
        public Thread Thread
        {
            get { return (m_pThread); }
        }
        #endregion // Properties

        #region Constructor(s)
        public uiThreadListViewItem(Thread thread)
            : base()
        {
            Initialise(thread);
            UpdateView();
        }

        public uiThreadListViewItem(Thread thread, String text)
            : base(text)
        {
            Initialise(thread);
            UpdateView();
        }

        private void Initialise(Thread thread)
        {
            this.m_pThread = thread;
            // A new ListViewItem already holds one sub-item for its Text, so these five adds make
            // indexes 0 to 4 valid before UpdateView writes them.
            this.SubItems.Add(new ListViewSubItem());
            this.SubItems.Add(new ListViewSubItem());
            this.SubItems.Add(new ListViewSubItem());
            this.SubItems.Add(new ListViewSubItem());
            this.SubItems.Add(new ListViewSubItem());
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public void UpdateView()
        {
            // Writing index 0 replaces the item's Text, including any text passed to the second
            // constructor.
            this.SubItems[c_nID].Text = Thread.ManagedThreadId.ToString();
            this.SubItems[c_nName].Text = Thread.Name;
            this.SubItems[c_nBackground].Text = Thread.IsBackground.ToString();
            this.SubItems[c_nAlive].Text = Thread.IsAlive.ToString();
            // The column headed Priority receives the ThreadState text, such as Running or
            // WaitSleepJoin.
            this.SubItems[c_nPriority].Text = Thread.ThreadState.ToString();
        }
        #endregion // Controller Methods

        #region Variables
        private Thread m_pThread;
        #endregion // Variables
    }
    #endregion // uiThreadListViewItem
} // LORVIVIO.Base.Threading
