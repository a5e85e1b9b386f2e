namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// State of a content-tree process as it goes through the engine.
    /// </summary>
    /// The engine prebuilds UnBuilt, Initialised and Prebuilding processes, builds BuildSelf processes
    /// and keeps iterating while any process is in one of those states. Processors name the
    /// same states under other names; those names share the value of the state
    /// the engine acts on.
    public enum ProcessState
    {
        /// <summary>No state set yet (dependency holder).</summary>
        None,
        /// <summary>Not yet prebuilt; the engine prebuilds it.</summary>
        UnBuilt,
        /// <summary>Process of the content tree, as the engine receives it; waits for its prebuild.</summary>
        Created = UnBuilt,
        /// <summary>Prebuild done; the process builds itself in this iteration.</summary>
        BuildSelf,
        /// <summary>Made by its processor's prebuild; the process builds itself in this iteration.</summary>
        Prebuild = BuildSelf,
        /// <summary>
        /// Made by its processor's prebuild and required by what depends on it; the process builds itself in this
        /// iteration.
        /// </summary>
        RequiredPrebuild = BuildSelf,
        /// <summary>Prebuild done; the process builds itself in this iteration.</summary>
        Prebuilt = BuildSelf,
        /// <summary>Prepared; the process builds itself in this iteration.</summary>
        Prepared = BuildSelf,
        /// <summary>Ready; the process builds itself in this iteration.</summary>
        Ready = BuildSelf,
        /// <summary>Being processed; the process builds itself in this iteration.</summary>
        Processing = BuildSelf,
        /// <summary>
        /// Builds itself in this iteration; its outputs are made outside the content tree's view (resource
        /// conversions), so the engine may skip it when it is up to date.
        /// </summary>
        Skippable = BuildSelf,
        /// <summary>Built.</summary>
        Built,
        /// <summary>Done; replaced by the processes its prebuild produced.</summary>
        Complete,
        /// <summary>Done; replaced by the processes its prebuild produced.</summary>
        Completed = Complete,
        /// <summary>Done; its work was put into other processes.</summary>
        Synthesized,
        /// <summary>Dropped; nothing to build.</summary>
        Discard,
        /// <summary>Skipped; nothing to build.</summary>
        Skipped,
        /// <summary>Disabled by configuration.</summary>
        Disabled,
        /// <summary>Ignored.</summary>
        Ignored,
        /// <summary>Waiting on another process.</summary>
        Waiting,
        /// <summary>Invalid; never built.</summary>
        BuildInvalid,
        /// <summary>First prebuild pass done (its dependencies synced); the processor's prebuild runs again.</summary>
        Prebuilding,
        /// <summary>
        /// Process made by a processor (the state every new process starts in); the engine prebuilds it. The
        /// platform processor takes one as already prebuilt by the processor that made it.
        /// </summary>
        Initialised,
        /// <summary>Done; its work was put into other processes, and its inputs may need building again.</summary>
        Input,
        /// <summary>Not initialised.</summary>
        Uninitialised = None,
    }

} // LORVIVIO.Pipeline.Core namespace
