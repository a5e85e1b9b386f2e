using System;

namespace LORVIVIO.Base.Profiling
{
    /// <summary>
    /// A timed step started by <see cref="IProfiler.StartTask"/>.
    /// </summary>
    [Obsolete("Use Universal Log profiling messages.")]
    public interface ITask
    {
        /// <summary>
        /// Stops the task's timer.
        /// </summary>
        void Stop();
    } // ITask
} // LORVIVIO.Base.Profiling namespace
