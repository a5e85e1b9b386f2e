using System;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// Flags that change how the asset build engine operates.
    /// </summary>
    [Flags]
    public enum EngineFlags
    {
        /// <summary>No flags; a plain build of the given input.</summary>
        Default = 0,
        /// <summary>Build into the preview folder rather than the build folders.</summary>
        Preview = (1 << 0),
        /// <summary>Rebuild the input even when its outputs are up to date.</summary>
        Rebuild = (1 << 1),
        /// <summary>Force processors to rebuild everything they produce.</summary>
        ForceRebuild = (1 << 2),
        /// <summary>Build through Incredibuild XGE.</summary>
        XGE = (1 << 3),
        /// <summary>A user is present: message boxes and progress windows may be shown.</summary>
        Interactive = (1 << 4),
        /// <summary>Hold the machine-wide engine lock while building.</summary>
        AcquireEngineLock = (1 << 5),
        /// <summary>Load the branch's content tree before resolving the input.</summary>
        ContentTree = (1 << 6),
        /// <summary>Delete the outputs that are about to be built before building.</summary>
        DeleteBuiltFiles = (1 << 7),
        /// <summary>Log extra diagnostic information.</summary>
        Diagnostics = (1 << 8),
        /// <summary>Pass the rebuild switch on to Incredibuild.</summary>
        ForceIncredibuildRebuild = (1 << 9),
        /// <summary>Log input and output data sizes after the build.</summary>
        PipelineStatisticsAnalysis = (1 << 10),
        /// <summary>Sync dependencies from source control during prebuild.</summary>
        SyncDependencies = (1 << 11),
        /// <summary>Build content whatever its configured enabled state.</summary>
        IgnoreConfigState = (1 << 12),
        /// <summary>Rebuild assets whose outputs are missing.</summary>
        RebuildMissingAssets = (1 << 13),
        /// <summary>Ask the converters for debug output.</summary>
        DebugConversion = (1 << 14),
        /// <summary>Bonus content was named explicitly by the caller.</summary>
        BonusContentSpecified = (1 << 15),
        /// <summary>Validate the input only; produce no data.</summary>
        ValidationOnly = (1 << 16),
        /// <summary>Produce outputs that delete data from the target.</summary>
        ProduceDeleteOutupts = (1 << 17),
        /// <summary>The high bit, set by the cutscene RPF builder job's default flags.</summary>
        HighBit = (1 << 31),
    }

} // LORVIVIO.Pipeline.Core namespace
