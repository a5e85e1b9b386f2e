namespace LORVIVIO.Base.Tasks
{
    /// <summary>
    /// Defines the status of a task.
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// Task is waiting for execution to start.
        /// </summary>
        Pending,

        /// <summary>
        /// Task is running.
        /// </summary>
        Running,

        /// <summary>
        /// Completed successfully.
        /// </summary>
        Completed,

        /// <summary>
        /// An unhandled exception was thrown during execution.
        /// </summary>
        Faulted,

        /// <summary>
        /// The task was canceled before or during execution.
        /// </summary>
        Cancelled
    }
}
