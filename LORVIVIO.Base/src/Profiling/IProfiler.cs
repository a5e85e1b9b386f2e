using System;

namespace LORVIVIO.Base.Profiling
{
    /// <summary>
    /// Kept only for existing callers; new profiling goes through LogLevel.Profile and ProfileEnd
    /// entries.
    /// </summary>
    [Obsolete("Use Universal Log profiling messages.")]
    public interface IProfiler
    {
        /// <summary>
        /// Starts a new profiled task.
        /// </summary>
        ITask StartTask(String taskName);

        /// <summary>
        /// Stops a task.
        /// </summary>
        void StopTask(ITask task);

        void WriteLog(String pathname);
    }
}
