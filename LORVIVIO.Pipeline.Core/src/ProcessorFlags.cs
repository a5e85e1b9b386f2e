using System;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// Processor behaviour flags (set with ProcessorFlagsAttribute).
    /// </summary>
    [Flags]
    public enum ProcessorFlags
    {
        /// <summary>No flags.</summary>
        None = 0,
        /// <summary>Processor is enabled.</summary>
        Enabled = (1 << 0),
        /// <summary>Processor only turns designer processes into other processes.</summary>
        Preprocessor = (1 << 1),
        /// <summary>Processor is slow to build.</summary>
        Slow = (1 << 2),
        /// <summary>Processor's tasks may run in parallel.</summary>
        Parallel = (1 << 3),
        /// <summary>Processor gathers the outputs of its processes.</summary>
        GatherOutputs = (1 << 4),
        /// <summary>Processor works out its dependencies itself.</summary>
        OptimisedDependencies = (1 << 5),
        /// <summary>Processes depending on this processor's processes may be prebuilt before it builds.</summary>
        PrebuildLocalOnly = (1 << 6),
        /// <summary>Processes depending on this processor's processes are prebuilt only after it builds.</summary>
        PrebuildChildrenlater = (1 << 7),
        /// <summary>Default processor flags.</summary>
        Default = Enabled,
    }

} // LORVIVIO.Pipeline.Core namespace
