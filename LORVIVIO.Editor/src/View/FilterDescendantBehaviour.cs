namespace LORVIVIO.Editor.View
{
    /// <summary>
    /// Says which descendants of an item that passes a filter are shown with it.
    /// </summary>
    public enum FilterDescendantBehaviour
    {
        /// <summary>
        /// All descendants of the item are shown.
        /// </summary>
        IncludeAllDescendants = 0,

        /// <summary>
        /// Only descendants that pass the filter themselves are shown.
        /// </summary>
        IncludeMatchingDescendants = 1,
    } // LORVIVIO.Editor.View.FilterDescendantBehaviour {Enum}
} // LORVIVIO.Editor.View namespace
