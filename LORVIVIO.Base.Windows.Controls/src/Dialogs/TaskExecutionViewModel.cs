using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using LORVIVIO.Base.Tasks;

namespace LORVIVIO.Base.Windows.Dialogs
{
    /// <summary>
    /// View model of a <see cref="TaskExecutionDialog"/>: runs a task on a worker thread and
    /// exposes its progress, message and status.
    /// </summary>
    public class TaskExecutionViewModel : INotifyPropertyChanged
    {
        #region Member Data
        private double m_progress;
        private String m_message;
        private TaskStatus m_status;
        private readonly Dispatcher m_dispatcher;
        #endregion // Member Data

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the creating thread once the task has finished.
        /// </summary>
        public event EventHandler Completed;
        #endregion // Events

        #region Properties
        /// <summary>Dialog title.</summary>
        public String Title { get; private set; }

        /// <summary>Task being run.</summary>
        public ITask Task { get; private set; }

        /// <summary>Context the task runs with.</summary>
        public ITaskContext Context { get; private set; }

        /// <summary>Cancellation source behind the context's token.</summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        /// <summary>Close the dialog by itself when the task finishes.</summary>
        public bool AutoCloseOnCompletion { get; set; }

        /// <summary>Progress (0 to 1).</summary>
        public double Progress
        {
            get { return (m_progress); }
            private set { m_progress = value; OnPropertyChanged("Progress"); }
        }

        /// <summary>Last progress message.</summary>
        public String Message
        {
            get { return (m_message); }
            private set { m_message = value; OnPropertyChanged("Message"); }
        }

        /// <summary>Task status.</summary>
        public TaskStatus Status
        {
            get { return (m_status); }
            private set { m_status = value; OnPropertyChanged("Status"); }
        }
        #endregion // Properties

        #region Constructor(s)
        public TaskExecutionViewModel(String title, ITask task, CancellationTokenSource cts, ITaskContext context)
        {
            this.Title = title;
            this.Task = task;
            this.CancellationTokenSource = cts;
            this.Context = context;
            this.Message = String.Empty;
            this.Status = task.Status;
            this.m_dispatcher = Dispatcher.CurrentDispatcher;

            System.Progress<TaskProgress> progress = task.Progress as System.Progress<TaskProgress>;
            if (null != progress)
                progress.ProgressChanged += (s, p) => this.OnProgress(p);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Start the task on a worker thread.
        /// </summary>
        public void Start()
        {
            this.Status = TaskStatus.Running;
            this.Task.ExecuteAsync(this.Context).ContinueWith(t =>
                m_dispatcher.BeginInvoke(new Action(this.OnTaskFinished)));
        }

        /// <summary>
        /// Request cancellation of the task.
        /// </summary>
        public void Cancel()
        {
            if (null != this.CancellationTokenSource)
                this.CancellationTokenSource.Cancel();
        }
        #endregion // Controller Methods

        #region Private Methods
        private void OnProgress(TaskProgress value)
        {
            this.Progress = value.Relative ? System.Math.Min(1.0, this.Progress + value.Progress) : value.Progress;
            if (null != value.Message)
                this.Message = value.Message;
        }

        private void OnTaskFinished()
        {
            this.Status = this.Task.Status;
            if (TaskStatus.Completed == this.Status)
                this.Progress = 1.0;
            if (null != this.Task.Exception)
                this.Message = this.Task.Exception.Message;
            EventHandler handler = this.Completed;
            if (null != handler)
                handler(this, EventArgs.Empty);
        }

        private void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(name));
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Base.Windows.Dialogs namespace
