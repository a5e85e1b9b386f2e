/*
 * Runs when a floating window is closing. It walks every item in the window's groups and sorts the
 * views into those that can be hidden and those that must be closed, then asks the manager to
 * close the second set. Only if the manager agrees does it detach those views, drop their
 * bookmarks and hide the rest. Cancelled tells the caller whether the window must stay open, and
 * activation is moved elsewhere if the active view lived in this window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents the operator that is produced when a floating window is being closed.
    /// </summary>
    internal class FloatingWindowClosingOperator : ScopedViewOperator
    {
        /// <summary>
        /// The floating window that is being closed.
        /// </summary>
        private readonly RsDockingFloatingWindow _window;

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatingWindowClosingOperator"/> class.
        /// </summary>
        /// <param name="manager">The manager that the window is within.</param>
        /// <param name="window">The floating window that is being closed.</param>
        public FloatingWindowClosingOperator(
            RsDockingManager manager, RsDockingFloatingWindow window)
            : base(manager)
        {
            this._window = window;
        }

        /// <summary>
        /// Gets a value indicating whether the action has been cancelled.
        /// </summary>
        public bool Cancelled { get; private set; }

        /// <summary>
        /// Provides the customized operation logic for this operator.
        /// </summary>
        protected override void ExecuteOverride()
        {
            // Records whether the manager's active view sits in this window, so activation can be
            // moved once the window's content is gone.
            bool wasActive = false;
            bool anyHidden = false;
            RsViewGroupControl[] groups = VisualTree.GetGroups(this._window).ToArray();
            List<RsDockingView> views = new List<RsDockingView>();
            List<RsViewGroupItemControl> itemsToClear = new List<RsViewGroupItemControl>();
            List<RsViewGroupItemControl> itemsToHide = new List<RsViewGroupItemControl>();
            foreach (RsViewGroupControl group in groups)
            {
                foreach (object item in group.Items)
                {
                    if (!(item is UIElement visual))
                    {
                        continue;
                    }

                    // A collapsed item still belongs to the window, so the window cannot close
                    // even though the item needs no work.
                    if (visual.Visibility == Visibility.Collapsed)
                    {
                        anyHidden = true;
                        continue;
                    }

                    if (item is RsViewGroupItemControl cast)
                    {
                        // Views that can hide are kept and only hidden, which also keeps the
                        // window alive; all other views are queued to be closed.
                        if (cast.View.CanHide)
                        {
                            anyHidden = true;
                            itemsToHide.Add(cast);
                        }
                        else
                        {
                            views.Add(cast.View);
                            itemsToClear.Add(cast);
                        }

                        if (this.Manager.InternalActiveView == cast.View)
                        {
                            wasActive = true;
                        }
                    }
                }
            }

            if (views.Count > 0)
            {
                // If the manager refuses the close, return before any item is cleared or hidden,
                // so the window is left exactly as it was.
                if (!this.Manager.PartialClose(views))
                {
                    this.Cancelled = true;
                    return;
                }

                foreach (RsViewGroupItemControl cast in itemsToClear)
                {
                    cast.View = null;
                }

                // Bookmarks are gathered across the whole manager, so no group keeps a bookmark
                // that points to a closed view.
                IBookmarkLocation[] bookmarks = VisualTree.GetBookmarks(this.Manager);
                foreach (RsDockingView view in views)
                {
                    foreach (IBookmarkLocation bookmark in bookmarks)
                    {
                        if (bookmark.Bookmark.View == view)
                        {
                            bookmark.Group.Items.Remove(bookmark.Bookmark);
                        }
                    }
                }
            }

            foreach (RsViewGroupItemControl cast in itemsToHide)
            {
                cast.Visibility = Visibility.Hidden;
            }

            // For example, one closable view plus one hideable view gives Cancelled true; two
            // closable views give false.
            this.Cancelled = anyHidden;
            if (wasActive)
            {
                Activator.Activate(this.Manager);
            }
        }
    }
}
