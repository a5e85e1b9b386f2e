using System.Linq;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the behaviour when a view group item is
    /// dragged off a floating window and into the docking mode.
    /// </summary>
    internal class ViewItemDockToBookmarkOperator : ScopedViewOperator
    {
        #region Fields
        /// <summary>
        /// The bookmark the item docks to, if any.
        /// </summary>
        private readonly IBookmarkLocation _bookmark;

        /// <summary>
        /// The content item that is being torn off its floating control.
        /// </summary>
        private readonly RsViewGroupItemControl _item;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewItemDockToBookmarkOperator"/>
        /// class.
        /// </summary>
        /// <param name="manager">
        /// The manager that contains the group being moved.
        /// </param>
        /// <param name="item">
        /// The view item that is being dragged out of a floating group.
        /// </param>
        public ViewItemDockToBookmarkOperator(RsDockingManager manager, RsViewGroupItemControl item)
            : base(manager)
        {
            _item = item;
            // The constructor looks up the bookmark with true, and the float operator looks it up
            // with false, so the two operators search for different kinds of bookmark.
            _bookmark = GetLastBookmarkForView(manager, item.View, true);
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Method that contains the actual code of the operator.
        /// </summary>
        protected override void ExecuteOverride()
        {
            RsViewGroupControl target;
            int targetPos;
            if (_bookmark != null)
            {
                target = _bookmark.Group;
                targetPos = target.Items.IndexOf(_bookmark.Bookmark);
                // The bookmark is removed and its index reused, so the item takes the bookmark's
                // exact place.
                target.Items.RemoveAt(targetPos);
            }
            else
            {
                // With no bookmark, the first group in the tree is used at index 0; when there are
                // no groups nothing happens.
                target = VisualTree.GetGroups(Manager).FirstOrDefault();
                targetPos = 0;
            }

            // Ensure a target was found
            if (target != null)
            {
                RsViewGroupControl source = _item.Owner;
                // The index is taken before removal, so a bookmark can be inserted back at the
                // same place.
                int sourcePos = source.Items.IndexOf(_item);
                bool bookmarked = _item.ShouldBookmark();
                RemoveItem(source, sourcePos);
                // A floating source keeps a bookmark at the item's old place, so the item can
                // later float back there.
                if (DockingProperties.GetIsDocked(source) != true && !bookmarked)
                {
                    RsViewGroupItemBookmark bookmark = this.Manager.Factory.CreateBookmarkControl();
                    bookmark.Priority = GetNextBookmarkPriority(Manager, _item.View);
                    bookmark.View = _item.View;
                    source.Items.Insert(sourcePos, bookmark);
                }

                target.Items.Insert(targetPos, _item);
                _item.IsSelected = true;
                Activator.Activate(Manager, target);
            }
        }

        /// <summary>
        /// Removes a specified item from a source group and inserts a bookmark if
        /// required.
        /// </summary>
        /// <param name="source">
        /// The group the item should be removed from.
        /// </param>
        /// <param name="sourceIndex">
        /// The child index into the group that represents the element to remove.
        /// </param>
        private void RemoveItem(RsViewGroupControl source, int sourceIndex)
        {
            if (source.Items[sourceIndex] is RsViewGroupItemControl item)
            {
                if (item.ShouldBookmark())
                {
                    RsViewGroupItemBookmark bookmark = this.Manager.Factory.CreateBookmarkControl();
                    bookmark.Priority = ViewOperator.GetNextBookmarkPriority(Manager, item.View);
                    bookmark.View = item.View as RsToolWindow;
                    // The bookmark is inserted at the item's index, which pushes the item to index
                    // + 1 before it is removed.
                    source.Items.Insert(sourceIndex, bookmark);
                    source.Items.RemoveAt(sourceIndex + 1);
                }
                else
                {
                    source.Items.RemoveAt(sourceIndex);
                }
            }
        }
        #endregion // Methods
    }
}
