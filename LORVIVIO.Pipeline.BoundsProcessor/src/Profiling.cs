using LORVIVIO.Base.Profiling;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    /// <summary>
    /// The BoundsProcessor task profiler.
    /// </summary>
    internal static class Profiling
    {
        #region Properties

        /// <summary>
        /// Task profiler (for command line builds).
        /// </summary>
        internal static IProfiler TheProfiler
        {
            // This must be set before any processing, because the processor starts and stops tasks
            // on it without a null check.
            get;
            set;
        }

        #endregion // Properties
    } // Profiling
} // LORVIVIO.Pipeline.BoundsProcessor
