using System.Windows;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the behaviour when a view group is torn off and
    /// dragged into a floating window.
    /// </summary>
    internal class ViewGroupTornOperator : ViewFloatOperatorBase
    {
        #region Fields
        /// <summary>
        /// The view group that is being dragged off its manager control.
        /// </summary>
        private readonly RsViewGroupControl _group;

        /// <summary>
        /// The position, in relative coordinates, that the mouse was from the top-left
        /// corner of the item.
        /// </summary>
        private readonly Point _relativePoint;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewGroupTornOperator"/> class.
        /// </summary>
        /// <param name="manager">
        /// The manager that contains the view group being moved.
        /// </param>
        /// <param name="group">
        /// The view group that is being dragged off its manager control.
        /// </param>
        /// <param name="point">
        /// The position, in relative coordinates, that mouse was from the top-left corner
        /// of the item when it was torn off.
        /// </param>
        public ViewGroupTornOperator(RsDockingManager manager, RsViewGroupControl group, Point point)
            : base(manager)
        {
            _group = group;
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
            return true;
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
            // A new group of the same kind receives the moved items; the original group is not
            // itself moved.
            RsViewGroupControl target = _group.CreateInstance(Manager.Factory);
            this.CleanupFloatingBookmarks();

            int selectedIndex = _group.SelectedIndex;
            int selectedIndexOffset = 0;
            // Items are walked backwards and each is inserted at 0, which keeps their order in the
            // target. The selected item is skipped and placed afterwards.
            for (int i = _group.Items.Count - 1; i >= 0; i--)
            {
                if (i != _group.SelectedIndex)
                {
                    UIElement item = this.RemoveFromGroupToFloat(_group, i);
                    if (item != null)
                    {
                        // selectedIndexOffset counts the moved items that came after the selected
                        // one. For example, with items 0 to 4, item 2 selected and all visible,
                        // the offset is 2; the others give [0,1,3,4], and inserting at 4 - 2 = 2
                        // puts the selected item back at index 2.
                        if (i > selectedIndex)
                        {
                            selectedIndexOffset++;
                        }

                        target.Items.Insert(0, item);
                    }
                }
            }

            if (selectedIndex >= 0)
            {
                // _group.SelectedIndex is read again because bookmarks left in place of removed
                // items may have changed it.
                UIElement selectedItem = this.RemoveFromGroupToFloat(_group, _group.SelectedIndex);
                if (selectedItem != null)
                {
                    target.Items.Insert(target.Items.Count - selectedIndexOffset, selectedItem);
                    target.SelectedItem = selectedItem;
                }
            }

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
            // A torn group always gets a new window.
            newWindow = true;
            return Manager.WindowManager.Create(_group);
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
            foreach (RsViewGroupItemControl item in _group.Views)
            {
                if (item.View != null && item.Visibility != Visibility.Collapsed)
                {
                    foreach (IBookmarkLocation bookmark in bookmarks)
                    {
                        // Only bookmarks in floating places are removed; docked bookmarks still
                        // record where the view goes when it docks.
                        if (bookmark.Bookmark.View == item.View &&
                            DockingProperties.GetIsDocked(bookmark.Bookmark) != true)
                        {
                            bookmark.Group.Items.Remove(bookmark.Bookmark);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes an item from the specified group at the specified child index.
        /// </summary>
        /// <param name="group">
        /// The group that the item should be removed from.
        /// </param>
        /// <param name="index">
        /// The index into the items collection within the group to remove.
        /// </param>
        /// <returns>
        /// The item that was removed from the group or null if the item that was being
        /// queried could not be removed or wasn't visible.
        /// </returns>
        private UIElement RemoveFromGroupToFloat(RsViewGroupControl group, int index)
        {
            RsViewGroupItemControl item = group.Items[index] as RsViewGroupItemControl;
            if (item == null)
            {
                return null;
            }

            if (item.Visibility == Visibility.Visible)
            {
                // Inserting the bookmark before removing the item means the item at index + 1 is
                // the original, so the slot keeps the same index.
                if (item.ShouldBookmark())
                {
                    RsViewGroupItemBookmark bookmark = this.Manager.Factory.CreateBookmarkControl();
                    bookmark.Priority = GetNextBookmarkPriority(Manager, item.View);
                    bookmark.View = item.View;
                    group.Items.Insert(index, bookmark);
                    group.Items.RemoveAt(index + 1);
                }
                else
                {
                    group.Items.RemoveAt(index);
                }

                return item;
            }

            return null;
        }
        #endregion // Methods
    }
}
