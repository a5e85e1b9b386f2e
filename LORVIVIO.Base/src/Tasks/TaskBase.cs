using System;

namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// Shared status, progress and completion handling of the tasks.
    /// </summary>
    public abstract class TaskBase : ITask
    {
        #region Member Data
        /// <summary>
        /// Progress handed to consumers; raises its event on the context it was created on.
        /// </summary>
        private readonly Progress<TaskProgress> _progress;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Gets the name of the task
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the current status of the task.
        /// </summary>
        public TaskStatus Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines whether the task reports progress or not (true by default).
        /// </summary>
        public Boolean ReportsProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Progress updates of this task (a <see cref="Progress{T}"/>: subscribe to its ProgressChanged).
        /// </summary>
        public IProgress<TaskProgress> Progress
        {
            get { return (this._progress); }
        }

        /// <summary>
        /// Gets the exception that occured when the task was executed.
        /// </summary>
        public Exception Exception
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Events
        /// <summary>
        /// Raised when the task finishes by either completing successfully, being cancelled
        /// or being faulted.
        /// </summary>
        public event TaskCompletedEventHandler OnTaskCompleted;

        /// <summary>
        /// Raised on the executing thread for each progress update, so a parent task can follow it.
        /// </summary>
        internal event Action<TaskProgress> ProgressReported;
        #endregion // Events

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        protected TaskBase(String name)
        {
            this.Name = name;
            this.Status = TaskStatus.Pending;
            this.ReportsProgress = true;
            this._progress = new Progress<TaskProgress>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Execute the task using the specified context. A fault or cancellation does not throw:
        /// it ends in <see cref="Status"/> and <see cref="Exception"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the task has run and was not reset.</exception>
        public void Execute(ITaskContext context)
        {
            if (null == context)
                throw (new ArgumentNullException("context"));
            if (TaskStatus.Pending != this.Status)
                throw (new InvalidOperationException(String.Format("Task '{0}' is {1}; reset it before executing it again.", this.Name, this.Status)));

            this.Status = TaskStatus.Running;
            try
            {
                context.Token.ThrowIfCancellationRequested();
                this.ExecuteCore(context);
                this.Status = TaskStatus.Completed;
            }
            catch (OperationCanceledException)
            {
                this.Status = TaskStatus.Cancelled;
            }
            catch (Exception ex)
            {
                this.Exception = ex;
                this.Status = TaskStatus.Faulted;
            }

            TaskCompletedEventHandler handler = this.OnTaskCompleted;
            if (null != handler)
                handler(this, new TaskCompletedEventArgs(this.Status, this.Exception));
        }

        /// <summary>
        /// Execute the task asynchronously using the specified context.
        /// </summary>
        public System.Threading.Tasks.Task ExecuteAsync(ITaskContext context)
        {
            return (System.Threading.Tasks.Task.Run(() => this.Execute(context)));
        }

        /// <summary>
        /// Resets that state of this task so that it can be executed again.
        /// </summary>
        public virtual void Reset()
        {
            this.Status = TaskStatus.Pending;
            this.Exception = null;
        }
        #endregion // Controller Methods

        #region Protected Methods
        /// <summary>
        /// Does the task's work; throws to fault the task.
        /// </summary>
        protected abstract void ExecuteCore(ITaskContext context);

        /// <summary>
        /// Passes a progress update on, unless the task does not report progress.
        /// </summary>
        protected void ReportProgress(TaskProgress value)
        {
            if (!this.ReportsProgress)
                return;

            Action<TaskProgress> handler = this.ProgressReported;
            if (null != handler)
                handler(value);
            ((IProgress<TaskProgress>)this._progress).Report(value);
        }
        #endregion // Protected Methods

        #region Nested Classes
        /// <summary>
        /// Progress given to the task's work; each report goes straight to ReportProgress.
        /// </summary>
        protected class Reporter : IProgress<TaskProgress>
        {
            private readonly TaskBase _task;

            public Reporter(TaskBase task)
            {
                this._task = task;
            }

            public void Report(TaskProgress value)
            {
                this._task.ReportProgress(value);
            }
        }
        #endregion // Nested Classes
    }
}
