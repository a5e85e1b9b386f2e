namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines the icons a search command's box can show.
    /// </summary>
    public enum SearchIconType
    {
        /// <summary>
        /// The search (magnifying glass) icon.
        /// </summary>
        Search,

        /// <summary>
        /// The filter icon.
        /// </summary>
        Filter,
    } // LORVIVIO.Editor.SearchIconType {Enum}
} // LORVIVIO.Editor {Namespace}
