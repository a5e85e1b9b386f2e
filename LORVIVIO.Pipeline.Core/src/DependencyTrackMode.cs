namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// How far a dependency walk goes.
    /// </summary>
    public enum DependencyTrackMode
    {
        /// <summary>Immediate dependencies only.</summary>
        Immediate,
        /// <summary>All dependencies, recursively.</summary>
        Recursive,
        /// <summary>Recursively, stopping at processes that do not need building.</summary>
        OnlyBuildRequired,
    }

} // LORVIVIO.Pipeline.Core namespace
