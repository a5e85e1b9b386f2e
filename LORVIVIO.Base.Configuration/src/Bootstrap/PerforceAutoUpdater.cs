/*
 * Watches a set of files in Perforce on a background thread and asks for a restart once any of
 * them changes. Init starts a BackgroundWorker whose DoWork opens one P4 connection and keeps it
 * for the whole poll loop. Every m_tickTime seconds that loop compares each file's have and head
 * revisions. When the loop ends, the completion handler detaches both handlers and calls
 * OnRestartRequest. The OnBeforeRestart override force-syncs the same files over a new connection.
 * The file list from GetFiles and the restart hook both come from BaseAutoUpdater.
 */
using System;
using System.ComponentModel;
using System.Threading;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Base.Configuration.Bootstrap
{
    /// <summary>
    /// General purpose P4 auto updater.
    /// </summary>
    [Obsolete("Use bootstrap.rb (to be replaced with exe soon) instead.", true)]
    public class PerforceAutoUpdater : BaseAutoUpdater
    {
        #region Fields

        /// <summary>
        /// How often to check for a changed file
        /// </summary>
        private int m_tickTime;

        /// <summary>
        /// Worker thread
        /// </summary>
        private BackgroundWorker m_worker;

        #endregion // Fields

        #region Constructor(s)

        /// <summary>
        /// tickTime is in seconds; Worker_DoWork turns it into milliseconds.
        /// </summary>
        public PerforceAutoUpdater(string pathToExe, bool addExecutable, bool forceRestart,
            string[] arguments, int tickTime)
            : base(pathToExe, addExecutable, forceRestart, arguments)
        {
            m_tickTime = tickTime;
        }

        /// <summary>
        /// Same as the constructor above, but uses the base constructor that takes no addExecutable
        /// flag.
        /// </summary>
        public PerforceAutoUpdater(string pathToExe, bool forceRestart,
            string[] arguments, int tickTime)
            : base(pathToExe, forceRestart, arguments)
        {
            m_tickTime = tickTime;
        }

        #endregion // Constructor(s)

        #region Public Methods

        /// <summary>
        /// Initialise stuff.
        /// </summary>
        public override void Init()
        {
            m_worker = new BackgroundWorker();
            m_worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            // Returns at once; polling runs on a worker thread.
            m_worker.RunWorkerAsync();
        }

        protected override void OnBeforeRestart()
        {
            P4 p4 = new P4();
            p4.Connect();
            foreach (string fileName in GetFiles())
            {
                // With -f, each file is fetched again even if the workspace already lists it as
                // synced.
                p4.Run("sync", "-f", fileName);
            }
            p4.Disconnect();
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Worker DoWork delegate.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Nothing signals this event, so WaitOne just waits out the timeout.
            AutoResetEvent autoResetEvent = new AutoResetEvent(false);
            P4 p4 = new P4();
            // For example, tickTime 30 gives 30000 ms between checks; tickTime 0 gives no wait
            // between checks.
            int sleepTime = m_tickTime * 1000;
            p4.Connect();
            // The loop has no cancellation and stops only when a change is found or an exception
            // escapes.
            while (!FileHasChanged(p4))
            {
                autoResetEvent.WaitOne(sleepTime);
            }
            p4.Disconnect();
        }

        /// <summary>
        /// Worker RunWorkerCompleted delegate.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Removal works through delegate equality, so a new delegate for the same method
            // detaches the one added in Init.
            m_worker.DoWork -= new DoWorkEventHandler(Worker_DoWork);
            m_worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

            // Runs whether DoWork ended normally or threw, because e.Error is not checked.
            OnRestartRequest();
        }

        /// <summary>
        /// Run various checks to determine if a file has changed on perforce.
        /// </summary>
        /// <param name="p4"></param>
        /// <returns></returns>
        private bool FileHasChanged(P4 p4)
        {
            int haveRev;
            int headRev;
            foreach (string fileName in GetFiles())
            {
                // Reset for each file so a value left from an earlier file is not carried over.
                haveRev = 0;
                headRev = GetHeadRevision(p4, fileName, ref haveRev);
                // Returns on the first mismatch. For example, have 3 and head 5 gives true, and a
                // file never synced (have 0, head 4) also gives true.
                if (haveRev != headRev)
                {
                    return true;
                }
            }

            // An empty file list also gives false, so the poll loop keeps waiting.
            return false;
        }

        /// <summary>
        /// Gets the head revision for a particular file.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="fileName"></param>
        /// <param name="haveRevision"></param>
        /// <returns></returns>
        private int GetHeadRevision(P4 p4, string fileName, ref int haveRevision)
        {
            try
            {
                FileState fs = new FileState(p4, fileName);
                haveRevision = fs.HaveRevision;
                return fs.HeadRevision;
            }
            catch
            {
                // Any lookup failure gives 0 for both revisions, so the file counts as unchanged.
                haveRevision = 0;
                return 0;
            }
        }

        #endregion // Private Methods
    }

} // LORVIVIO.Base.Configuration.Bootstrap namespace
