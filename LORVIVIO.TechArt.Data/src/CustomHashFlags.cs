using System;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Changes what a data object's 128-bit hash takes in.
    /// </summary>
    [Flags]
    public enum CustomHashFlags
    {
        None = 0,

        /// <summary>
        /// Leave out whether objects are locked (read-only), so only content counts.
        /// </summary>
        IgnoreReadOnly = 1,
    }
}
