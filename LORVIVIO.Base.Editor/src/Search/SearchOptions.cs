using System;

namespace LORVIVIO.Base.Editor.Search
{
    /// <summary>
    /// The search options that can be used for a search
    /// </summary>
    [Flags]
    public enum SearchOptions
    {
        /// <summary>
        /// No options should be used during the search
        /// </summary>
        None = 0,

        /// <summary>
        /// For a string search the case should be ignored
        /// </summary>
        IgnoreCase = 1,
    }
}
