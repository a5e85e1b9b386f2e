using System.Windows;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the behaviour when a view group item is from
    /// the docking mode and into its own window.
    /// </summary>
    internal class ViewItemFloatToBookmarkOperator : ViewFloatOperatorBase
    {
        #region Fields
        /// <summary>
        /// The location of the last floating bookmark for the item's view, if any.
        /// </summary>
        private readonly IBookmarkLocation _bookmarkLocation;

        /// <summary>
        /// The content item that is being torn off its manager control.
        /// </summary>
        private readonly RsViewGroupItemControl _item;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ViewItemFloatToBookmarkOperator"/> class.
        /// </summary>
        /// <param name="manager">
        /// The manager that contains the view group being moved.
        /// </param>
        /// <param name="item">
        /// The view item that is being torn off a group.
        /// </param>
        public ViewItemFloatToBookmarkOperator(
            RsDockingManager manager,
            RsViewGroupItemControl item)
            : base(manager)
        {
            _item = item;
            // The last floating bookmark for the view is looked up once, when the operator is
            // constructed; later lookups reuse it.
            _bookmarkLocation = GetLastBookmarkForView(manager, item.View, false);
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
            RsViewGroupControl target = this.GetTargetFromBookmark();
            if (target != null)
            {
                // The index is read before RemoveItemToFloat, since removing the item can shift
                // positions only in its own group; the bookmark's index is then reused so the item
                // replaces the bookmark in place.
                int index = target.Items.IndexOf(_bookmarkLocation.Bookmark);
                this.RemoveItemToFloat();
                target.Items.RemoveAt(index);
                target.Items.Insert(index, _item);
                target.SelectedItem = _item;
                return target;
            }
            else
            {
                // With no bookmark, a new group is created for the view and gets a title bar
                // because it sits alone in a new window.
                target = this.Manager.Factory.CreateDefaultGroupControlForView(_item.View);
                this.RemoveItemToFloat();
                target.Items.Add(_item);
                target.SelectedItem = _item;
                target.ShowWindowTitleBar = true;
                return target;
            }
        }

        /// <summary>
        /// Gets the window for this operator where it should perform its operations.This
        /// method will be called after <see cref="GetFloatingTarget"/>.
        /// </summary>
        /// <param name="newWindow">
        /// A value indicating whether the window returned was created new or was re-used.
        /// </param>
        /// <returns>
        /// The window for where this operator should perform its operations.
        /// </returns>
        protected override RsDockingFloatingWindow GetFloatingWindow(out bool newWindow)
        {
            RsDockingFloatingWindow window = this.GetWindowFromBookmark();
            // A window is reused when the bookmark already lives in a floating window; otherwise a
            // new one is created and set up by the base class.
            newWindow = window == null;
            return window ?? Manager.WindowManager.Create(_item);
        }

        /// <summary>
        /// Gets the target to float the item to from the bookmark associated with this
        /// item.
        /// </summary>
        /// <returns>
        /// The target to float the item to from the bookmark associated with this item;
        /// otherwise, null.
        /// </returns>
        private RsViewGroupControl GetTargetFromBookmark()
        {
            if (_bookmarkLocation?.Bookmark == null)
            {
                return null;
            }

            return _bookmarkLocation.Group;
        }

        /// <summary>
        /// Gets the window from the bookmark associated with this item.
        /// </summary>
        /// <returns>
        /// The window from the bookmark associated with this item, if it exists; otherwise
        /// null.
        /// </returns>
        private RsDockingFloatingWindow GetWindowFromBookmark()
        {
            if (_bookmarkLocation?.Bookmark == null)
            {
                return null;
            }

            return Window.GetWindow(_bookmarkLocation.Group) as RsDockingFloatingWindow;
        }

        /// <summary>
        /// Removes an item from the group its in to another location.
        /// </summary>
        private void RemoveItemToFloat()
        {
            RsViewGroupControl group = RsViewGroupControl.GroupFromItem(_item);
            int index = group.Items.IndexOf(_item);
            // The item's old place keeps a bookmark when required, inserted before removal so that
            // the bookmark takes the item's index.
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
