using System;

namespace LORVIVIO.Pipeline.Core.Build
{

    /// <summary>
    /// Types of content a build covers.
    /// </summary>
    [Flags]
    public enum BuildType
    {
        /// <summary>No particular type.</summary>
        None = 0,
        /// <summary>All content.</summary>
        All = ~0,
    }

} // LORVIVIO.Pipeline.Core.Build namespace
