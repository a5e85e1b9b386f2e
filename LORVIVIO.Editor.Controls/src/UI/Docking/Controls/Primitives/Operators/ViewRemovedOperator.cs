namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operation that removes specific views from the visual tree.
    /// </summary>
    internal class ViewRemovedOperator : ScopedViewOperator
    {
        #region Fields

        /// <summary>
        /// A private collection containing the views to remove.
        /// </summary>
        private readonly RsDockingView[] _views;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewRemovedOperator"/> class.
        /// </summary>
        /// <param name="manager">
        /// The manager containing the views that should be resolved.
        /// </param>
        /// <param name="views">
        /// The collection containing the views that were removed from the docking manager.
        /// </param>
        public ViewRemovedOperator(RsDockingManager manager, RsDockingView[] views)
            : base(manager)
        {
            _views = views;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Performs the actual navigation operation against the visual tree.
        /// </summary>
        protected override void ExecuteOverride()
        {
            // Removing several views must cause at most one activation, done after every removal
            // is complete.
            bool isCurrentActive = false;
            RsViewGroupControl currentGroup = null;
            // Bookmarks are gathered once before any removal so the loop below can edit group
            // collections safely.
            IBookmarkLocation[] bookmarks = VisualTree.GetBookmarks(Manager);
            foreach (RsDockingView view in _views)
            {
                IViewLocation location = VisualTree.FindView(Manager, view);
                if (location.Item != null)
                {
                    // Only the group of the active view is remembered; activation afterwards
                    // starts from there.
                    if (Manager.InternalActiveView == location.Item.View)
                    {
                        isCurrentActive = true;
                        currentGroup = location.Group;
                    }
                    // The view is detached before its item leaves the group, matching
                    // TearDownVisualTree.
                    location.Item.View = null;
                    location.Group.Items.Remove(location.Item);
                }

                // All saved placeholders of the view are dropped too, whether it was visible or
                // not, so it cannot be restored to old positions.
                foreach (IBookmarkLocation bookmarkLocation in bookmarks)
                {
                    if (bookmarkLocation.Bookmark.View == view)
                    {
                        bookmarkLocation.Group.Items.Remove(bookmarkLocation.Bookmark);
                    }
                }
            }

            if (isCurrentActive)
            {
                // Groups emptied by the removal are not resolved here, so activation searches the
                // tree as it stands.
                Activator.ActivateFromRemovedView(Manager, currentGroup);
            }
        }
        #endregion Methods
    }
}
