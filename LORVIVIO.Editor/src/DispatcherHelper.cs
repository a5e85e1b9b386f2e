using System;
using System.Windows.Threading;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Runs work on the UI thread's dispatcher. <see cref="Initialize"/> records the dispatcher of
    /// the calling thread as the UI dispatcher; until then the application's dispatcher, or the
    /// calling thread's, is used.
    /// </summary>
    public static class DispatcherHelper
    {
        #region Fields
        /// <summary>
        /// The dispatcher recorded by <see cref="Initialize"/>.
        /// </summary>
        private static Dispatcher _uiDispatcher;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the dispatcher of the UI thread.
        /// </summary>
        public static Dispatcher UIDispatcher
        {
            get
            {
                if (_uiDispatcher != null)
                {
                    return _uiDispatcher;
                }

                return System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Queues the action on the UI thread.
        /// </summary>
        /// <param name="action">The work to run.</param>
        /// <param name="priority">The priority of the queued work.</param>
        public static void BeginInvokeOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (action == null)
            {
                return;
            }

            UIDispatcher.BeginInvoke(action, priority);
        }

        /// <summary>
        /// Forgets the dispatcher recorded by <see cref="Initialize"/>.
        /// </summary>
        public static void Deinitialize()
        {
            _uiDispatcher = null;
        }

        /// <summary>
        /// Runs the work queued on the calling thread's dispatcher, down to background priority.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }),
                frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Records the calling thread's dispatcher as the UI dispatcher.
        /// </summary>
        public static void Initialize()
        {
            _uiDispatcher = Dispatcher.CurrentDispatcher;
        }
        #endregion
    } // LORVIVIO.Editor.DispatcherHelper {Class}
} // LORVIVIO.Editor {Namespace}
