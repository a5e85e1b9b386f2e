using System;
using System.ComponentModel;
using System.Threading;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Allows you to emulate a running UI thread.
    /// </summary>
    public class UIThreadEmulator : BackgroundWorker
    {
        #region Private Variables
        private Mutex _mutex;
        private bool _callItDone;
        private bool _safeExit;
        #endregion // Private Variables

        #region Public Properties
        /// <summary>
        /// Milliseconds Start sleeps before waiting, giving the worker time to take the mutex
        /// first.
        /// </summary>
        public int StartupTime { get; set; } = 5000;
        /// <summary>
        /// Milliseconds Start waits for the worker to release the mutex, which happens only after
        /// Exit.
        /// </summary>
        public int Timeout { get; set; } = 20000;
        #endregion // Public Properties

        #region Constructor
        public UIThreadEmulator()
        {
            _mutex = new Mutex();
            // The worker thread becomes the emulated UI thread.
            DoWork += new DoWorkEventHandler(DoUIWork);
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        ///		Start the thread running.
        /// </summary>
        /// <returns>True if the UI thread emulation setup has completed, false otherwise.</returns>
        public bool Start()
        {
            // Start blocks the caller until the worker finishes or the timeout passes.
            RunWorkerAsync();
            Thread.Sleep(StartupTime);
            // Acquired only once the worker releases it on exit; the wait result is ignored, and
            // the returned flag decides success.
            _mutex.WaitOne(Timeout);

            if (_safeExit == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        ///		Stop the thread running.
        /// </summary>
        public void Exit()
        {
            // The worker polls this flag about every 10 ms, so shutdown is not immediate.
            _callItDone = true;
        }
        #endregion // Public Methods

        #region Events
        /// <summary>
        ///		Event that is triggered when the UI thread is spawned.  This is triggered on a new thread.
        /// </summary>
        public event EventHandler Setup;

        /// <summary>
        ///		Event that is triggered when the UI thread is set to exit.  This is triggered on the UI thread.
        /// </summary>
        public event EventHandler TidyUp;
        #endregion // Events

        #region Thread Methods
        private void DoUIWork(object sender, DoWorkEventArgs args)
        {
            // The mutex is held for the thread's whole lifetime; its release is the signal that
            // tidy-up completed.
            _mutex.WaitOne();

            // Initialises the dispatcher helper on this thread, making it the UI thread for later
            // dispatcher calls.
            DispatcherHelper.Initialize();
            if (System.Threading.Thread.CurrentThread.Name == null)
            {
                System.Threading.Thread.CurrentThread.Name = "Simulated UI thread";
            }

            // Trigger setup event.
            Setup?.Invoke(this, new EventArgs());

            // Do UI processing checks
            while (_callItDone == false)
            {
                // Pumps queued dispatcher work, since this thread runs no real message loop.
                DispatcherHelper.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            TidyUp?.Invoke(this, new EventArgs());

            DispatcherHelper.Deinitialize();
            // Set before releasing the mutex so Start sees true once its wait succeeds.
            _safeExit = true;
            _mutex.ReleaseMutex();
        }
        #endregion // Thread Methods
    } // UIThreadEmulator
}
