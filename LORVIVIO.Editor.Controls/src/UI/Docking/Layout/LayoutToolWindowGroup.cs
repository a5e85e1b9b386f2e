namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Tab group for tool windows and bookmarks; documents are not allowed. CanPromoteSingleItem is
    /// true, unlike for the document group.
    /// </summary>
    public class LayoutToolWindowGroup : LayoutItemParent, ILayoutGroupChild
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutToolWindowGroup"/> class.
        /// </summary>
        public LayoutToolWindowGroup()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutToolWindowGroup"/> class.
        /// </summary>
        /// <param name="child">
        /// The layout item that will be the initial child within this object.
        /// </param>
        private LayoutToolWindowGroup(LayoutItem child)
        {
            // The wrapper copies the child's length so the splitter gives it the same share the
            // child had.
            Length = child.Length;
            // Add runs the child check and moves the child's Parent to this group.
            Add(child);
        }
        #endregion

        /// <inheritdoc/>
        public override bool CanPromoteSingleItem
        {
            get { return true; }
        }

        /// <summary>
        /// Creates a <see cref="LayoutToolWindowGroup"/> as the parent of the tool
        /// window passed in.
        /// </summary>
        /// <param name="toolWindow">
        /// The tool window that should have <see cref="LayoutToolWindowGroup"/> as is parent
        /// group.
        /// </param>
        /// <returns>
        /// A newly instantiated instance of the <see cref="LayoutToolWindowGroup"/>
        /// </returns>
        internal static LayoutToolWindowGroup CreateAsParent(LayoutToolWindow toolWindow)
        {
            return new LayoutToolWindowGroup(toolWindow);
        }

        /// <summary>
        /// Creates a <see cref="LayoutToolWindowGroup"/> as the parent of the bookmark
        /// passed in.
        /// </summary>
        /// <param name="bookmark">
        /// The bookmark that should have <see cref="LayoutToolWindowGroup"/> as is parent
        /// group.
        /// </param>
        /// <returns>
        /// A newly instantiated instance of the <see cref="LayoutToolWindowGroup"/>
        /// </returns>
        internal static LayoutToolWindowGroup CreateAsParent(LayoutBookmark bookmark)
        {
            // Wraps a bookmark the same way as a tool window, including the copied length.
            return new LayoutToolWindowGroup(bookmark);
        }

        /// <inheritdoc/>
        internal override bool IsChildAllowed(LayoutItem item)
        {
            // Nested groups are rejected, so a tool window group only ever holds leaf items.
            return item is LayoutToolWindow || item is LayoutBookmark;
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutToolWindowGroup
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
