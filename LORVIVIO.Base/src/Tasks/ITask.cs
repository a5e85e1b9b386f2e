using System;
using System.Threading.Tasks;

namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// Defines a task than when exectuted will do a piece of work.
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// Gets the name of the task
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets the current status of the task.
        /// </summary>
        TaskStatus Status { get; }

        /// <summary>
        /// Determines whether the task reports progress or not.
        /// </summary>
        Boolean ReportsProgress { get; set; }

        /// <summary>
        /// Gets the progress provider to report incremental updates for this task
        /// </summary>
        IProgress<TaskProgress> Progress { get; }

        /// <summary>
        /// Gets the exception that occured when the task was executed.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Raised when the task finishes by either completing successfully, being cancelled
        /// or being faulted.
        /// </summary>
        event TaskCompletedEventHandler OnTaskCompleted;

        /// <summary>
        /// Execute the task using the specified context.
        /// </summary>
        /// <param name="context">Context that is passed down to the individual tasks.</param>
        void Execute(ITaskContext context);

        /// <summary>
        /// Execute the task asynchronously using the specified context.
        /// </summary>
        /// <param name="context">Context that is passed down to the individual tasks.</param>
        /// <returns>A task into the now running execution.</returns>
        System.Threading.Tasks.Task ExecuteAsync(ITaskContext context);

        /// <summary>
        /// Resets that state of this task so that it can be executed again.
        /// </summary>
        void Reset();
    } // ITask
} // LORVIVIO.Base.Tasks
