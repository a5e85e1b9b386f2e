using System.Windows;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the behaviour when a view group item is torn
    /// off and dragged into a floating window.
    /// </summary>
    internal class ViewItemTornOperator : ViewFloatOperatorBase
    {
        #region Fields
        /// <summary>
        /// The content item that is being torn off its manager control.
        /// </summary>
        private RsViewGroupItemControl _item;

        /// <summary>
        /// The position, in relative coordinates, that the mouse was from the top-left
        /// corner of the item.
        /// </summary>
        private readonly Point _relativePoint;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewItemTornOperator"/> class.
        /// </summary>
        /// <param name="manager">
        /// The manager that contains the view group being moved.
        /// </param>
        /// <param name="item">
        /// The view item that is being torn off a group.
        /// </param>
        /// <param name="point">
        /// The position, in relative coordinates, that mouse was from the top-left corner
        /// of the item when it was torn off.
        /// </param>
        public ViewItemTornOperator(RsDockingManager manager, RsViewGroupItemControl item, Point point)
            : base(manager)
        {
            _item = item;
            _relativePoint = point;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Determines whether the given item or group can float.
        /// </summary>
        /// <returns>
        /// True if the item or group can float; false if it can't.
        /// </returns>
        protected override bool CanFloat()
        {
            return Manager.CanFloat(_item);
        }

        /// <summary>
        /// Gets the group control that represents the group control that should be placed
        /// into the window.
        /// </summary>
        /// <returns>
        /// The group control that was created.
        /// </returns>
        protected override RsViewGroupControl GetFloatingTarget()
        {
            // The target group is created before the item is removed, since the item's view
            // decides the group type.
            RsViewGroupControl target = Manager.Factory.CreateDefaultGroupControlForView(_item.View);
            this.RemoveItemToFloat();
            // Cleanup runs after removal, so the bookmark just left at the item's old docked place
            // is kept, while any floating bookmarks for the view are removed.
            this.CleanupFloatingBookmarks();
            target.Items.Add(_item);
            target.SelectedItem = _item;
            target.ShowWindowTitleBar = true;
            return target;
        }

        /// <summary>
        /// Gets the window for this operator where it should perform its operations.
        /// </summary>
        /// <param name="newWindow">
        /// A value indicating whether the window returned was created new or was re-used.
        /// </param>
        /// <returns>
        /// The window for where this operator should perform its operations.
        /// </returns>
        protected override RsDockingFloatingWindow GetFloatingWindow(out bool newWindow)
        {
            newWindow = true;
            // A torn item always gets a new window, unlike floating to a bookmark, which can reuse
            // one.
            return Manager.WindowManager.Create(_item);
        }

        /// <summary>
        /// Performs any window customizations that are required once the window is shown.
        /// </summary>
        /// <param name="window">
        /// The newly created window that this operator created.
        /// </param>
        /// <param name="target">
        /// The target that was used to construct the window with.
        /// </param>
        protected override void OnWindowShown(
            RsDockingFloatingWindow window,
            RsViewGroupControl target)
        {
            // The anchor keeps the mouse at the same offset inside the window, and EnterSizeMove
            // starts a drag right away so the window follows the cursor.
            window.Anchor = new FloatingMouseAnchor(target, _relativePoint);
            window.EnterSizeMove();
        }

        /// <summary>
        /// Cleans up the bookmarks that are inserted for the views within the torn group.
        /// </summary>
        private void CleanupFloatingBookmarks()
        {
            IBookmarkLocation[] bookmarks = VisualTree.GetBookmarks(Manager);
            foreach (IBookmarkLocation bookmark in bookmarks)
            {
                if (bookmark.Bookmark.View == _item.View &&
                    DockingProperties.GetIsDocked(bookmark.Bookmark) != true)
                {
                    bookmark.Group.Items.Remove(bookmark.Bookmark);
                }
            }
        }

        /// <summary>
        /// Removes an item from the group its in to another location.
        /// </summary>
        private void RemoveItemToFloat()
        {
            RsViewGroupControl group = RsViewGroupControl.GroupFromItem(_item);
            int index = group.Items.IndexOf(_item);
            if (_item.ShouldBookmark())
            {
                RsViewGroupItemBookmark bookmark = this.Manager.Factory.CreateBookmarkControl();
                bookmark.Priority = GetNextBookmarkPriority(Manager, _item.View);
                bookmark.View = _item.View;
                group.Items.Insert(index, bookmark);
                group.Items.RemoveAt(index + 1);
            }
            else
            {
                group.Items.RemoveAt(index);
            }
        }
        #endregion // Methods
    }
}
