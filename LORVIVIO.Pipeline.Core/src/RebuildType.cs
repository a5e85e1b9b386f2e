namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// When a process rebuilds.
    /// </summary>
    public enum RebuildType
    {
        /// <summary>Never rebuild.</summary>
        None,
        /// <summary>Rebuild when an input is newer than an output.</summary>
        IfModified,
        /// <summary>Rebuild when an input is newer than an output.</summary>
        IF_OUT_OF_DATE = IfModified,
        /// <summary>Always rebuild.</summary>
        Always,
        /// <summary>Always rebuild.</summary>
        Force = Always,
        /// <summary>Always rebuild.</summary>
        Full = Always,
        /// <summary>Clean the outputs before building.</summary>
        Clean,
    }

} // LORVIVIO.Pipeline.Core namespace
