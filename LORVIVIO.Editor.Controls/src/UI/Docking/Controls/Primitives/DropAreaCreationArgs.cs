namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents the argument got passed to the <see cref="IDropTargetFactory"/> to help generate
    /// all the drop targets contained within each drop area.
    /// </summary>
    internal class DropAreaCreationArgs
    {
        #region Properties
        /// <summary>
        /// Gets or sets the collection of bookmarks to use.
        /// </summary>
        public IBookmarkLocation[] Bookmarks { get; set; }

        /// <summary>
        /// Gets or sets the element that is actually getting dropped.
        /// </summary>
        public RsViewGroupControl Dropped { get; set; }

        /// <summary>
        /// Gets or sets the manager that defines the area to which the drop touch down on.
        /// </summary>
        public RsDockingManager Manager { get; set; }
        #endregion Properties
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DropAreaCreationArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
