namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// When implemented represents a location within a <see cref="RsDockSite"/> of a view group
    /// item bookmark.
    /// </summary>
    internal interface IBookmarkLocation
    {
        #region Properties

        /// <summary>
        /// Gets an instance describing the bookmark this location represents.
        /// </summary>
        RsViewGroupItemBookmark Bookmark { get; }

        /// <summary>
        /// Gets the view group that contains the item associated with the
        /// <see cref="Bookmark"/> to this location.
        /// </summary>
        RsViewGroupControl Group { get; }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.IBookmarkLocation {Interface}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
