using System;

namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// Data of the <see cref="ITask.OnTaskCompleted"/> event.
    /// </summary>
    public class TaskCompletedEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Status the task ended with: Completed, Faulted or Cancelled.
        /// </summary>
        public TaskStatus Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Exception that faulted the task; null otherwise.
        /// </summary>
        public Exception Exception
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskCompletedEventArgs(TaskStatus status, Exception exception)
        {
            this.Status = status;
            this.Exception = exception;
        }
        #endregion // Constructor(s)
    }
}
