using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Input;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// When implemented represents an operator that can be executed against the visual tree.
    /// </summary>
    internal abstract class ViewOperator
    {
        #region Methods

        /// <summary>
        /// When implemented performs the docking environment specific operation.
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Finds the visual instance of the specified view.
        /// </summary>
        /// <param name="manager">
        /// The manager that the specified view is located under.
        /// </param>
        /// <param name="view">
        /// The view to find.
        /// </param>
        /// <returns>
        /// The visual instance representing the specified view.
        /// </returns>
        public static RsViewGroupItemControl FindView(RsDockingManager manager, RsDockingView view)
        {
            // FindView always returns a location, never null, so the null-conditional only guards
            // the location itself; Item is null when the view is not shown in any group.
            return VisualTree.FindView(manager, view)?.Item;
        }

        /// <summary>
        /// Flags all bookmarks belonging to the specified view for removal.
        /// </summary>
        /// <param name="manager">
        /// The manager that the bookmarks are associated with.
        /// </param>
        /// <param name="view">
        /// The view whose bookmarks should be flagged for removal.
        /// </param>
        public static void RemoveBookmarks(RsDockingManager manager, RsDockingView view)
        {
        }

        /// <summary>
        /// Sets the keyboard focus to the content of the specified item.
        /// </summary>
        /// <param name="item">
        /// The view whose content should get focus.
        /// </param>
        public static void SetFocusOnContent(RsViewGroupItemControl item)
        {
            // Items that are not inside a view group yield no group, and nothing is focused.
            RsViewGroupControl group = RsViewGroupControl.GroupFromItem(item);
            if (group != null)
            {
                // Forcing a layout pass first lets the content host exist and be measured before
                // its first child is searched for focus.
                group.UpdateLayout();
                UIElement host = group.ContentHost;
                if (host != null)
                {
                    // Focus is moved later, at Render priority, so it runs after the template and
                    // content of the newly selected item have been applied; focusing at once can
                    // target stale or missing children.
                    host.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                // Clearing focus first makes the following call move focus even
                                // when keyboard focus already sits on an element inside the host.
                                Keyboard.ClearFocus();
                                KeyboardInput.FocusFirstChild(host);
                            }),
                        DispatcherPriority.Render);
                }
            }
        }

        /// <summary>
        /// Removes all the children from the tab groups.
        /// </summary>
        public static void TearDownVisualTree(RsDockingManager manager)
        {
            // GetGroups covers both the manager's own tree and every floating window, so floating
            // groups are torn down too.
            foreach (RsViewGroupControl group in VisualTree.GetGroups(manager))
            {
                foreach (object groupItem in group.Items)
                {
                    // Only real view items are detached; bookmarks in the same collection are
                    // simply dropped by the Clear below.
                    if (groupItem is RsViewGroupItemControl item)
                    {
                        // The view is detached from its item before the item leaves the group, so
                        // no item keeps a reference to a view after teardown.
                        item.View = null;
                    }
                }

                group.Items.Clear();
            }
        }

        /// <summary>
        /// Invokes the <see cref="VisualTree.Resolve(RsViewGroupControl)"/> method against
        /// all the tab groups given.
        /// </summary>
        /// <param name="groups">
        /// The tab groups to resolve.
        /// </param>
        public void ResolveGroups(IEnumerable<RsViewGroupControl> groups)
        {
            foreach (RsViewGroupControl group in groups)
            {
                VisualTree.Resolve(group);
            }
        }
        #endregion Methods

        #region Methods

        /// <summary>
        /// Gets the highest priority bookmark located in the specified <paramref name="manager"/>.
        /// </summary>
        /// <param name="manager">
        /// The <see cref="RsDockingManager"/> that is searched for the bookmark.
        /// </param>
        /// <param name="view">
        /// The <see cref="RsDockingView"/> to find the bookmark for.
        /// </param>
        /// <param name="dockedOnly">
        /// A value indicating whether docked or undocked bookmarks should be searched for.
        /// </param>
        /// <returns>
        /// The highest priority bookmark for the specified view if found; otherwise, null.
        /// </returns>
        protected static IBookmarkLocation GetLastBookmarkForView(
            RsDockingManager manager, RsDockingView view, bool dockedOnly)
        {
            // When the view has no matching bookmark, null is returned and callers must handle
            // that.
            IBookmarkLocation result = null;
            foreach (RsViewGroupControl group in VisualTree.GetGroups(manager))
            {
                foreach (object groupItem in group.Items)
                {
                    RsViewGroupItemBookmark bookmark;
                    // dockedOnly is compared with equality, so false selects only undocked
                    // bookmarks rather than meaning "any".
                    if ((bookmark = groupItem as RsViewGroupItemBookmark) != null &&
                        bookmark.View == view &&
                        DockingProperties.GetIsDocked(bookmark) == dockedOnly)
                    {
                        // Strict less-than keeps the first bookmark found when two share a
                        // priority; group order from GetGroups, manager tree first and floating
                        // windows after, decides which one wins.
                        if (result == null ||
                            result.Bookmark.Priority < bookmark.Priority)
                        {
                            result = new BookmarkLocation(group, bookmark);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the next available bookmark priority level.
        /// </summary>
        /// <param name="manager">
        /// The <see cref="LORVIVIO.Editor.UI.Docking.Controls.Primitives.RsDockingManager"/> that is
        /// searched to find out what the current highest priority bookmark is.
        /// </param>
        /// <param name="view">
        /// The view to find the bookmark for.
        /// </param>
        /// <returns>
        /// The next available bookmark priority level.  This is never negative and higher than
        /// the current highest priority bookmark.
        /// </returns>
        protected static int GetNextBookmarkPriority(
            RsDockingManager manager, RsDockingView view)
        {
            // Starting at zero keeps the result non-negative; a view with no bookmarks gets 0.
            int result = 0;
            foreach (RsViewGroupControl group in VisualTree.GetGroups(manager))
            {
                foreach (object groupItem in group.Items)
                {
                    RsViewGroupItemBookmark bookmark;
                    if ((bookmark = groupItem as RsViewGroupItemBookmark) != null &&
                        bookmark.View == view)
                    {
                        // One above the highest existing priority, e.g. bookmarks at 0 and 3 give
                        // 4, so a new bookmark outranks every older one for this view.
                        result = Math.Max(result, bookmark.Priority + 1);
                    }
                }
            }
            return result;
        }
        #endregion Methods

        #region Classes

        /// <summary>
        /// Represents a static class containing methods that can activate an item inside the visual
        /// tree.
        /// </summary>
        protected static class Activator
        {
            #region Methods

            /// <summary>
            /// Activates the specified docking manager.
            /// </summary>
            /// <param name="manager">
            /// The docking manager that should be activated.
            /// </param>
            /// <returns>
            /// A value indicating whether any content in the specified manager was able to be
            /// activated.
            /// </returns>
            public static bool Activate(RsDockingManager manager)
            {
                // A hidden manager is never searched, even if it holds visible groups.
                return
                    manager.Visibility == Visibility.Visible &&
                    ActivateItem(manager, manager.VisualChild);
            }

            /// <summary>
            /// Activates the specified floating window.
            /// </summary>
            /// <param name="window">
            /// The floating window that should be activated.
            /// </param>
            /// <returns>
            /// A value indicating whether any content in the specified window was able to be
            /// activated.
            /// </returns>
            public static bool Activate(RsDockingFloatingWindow window)
            {
                // The floating window is only brought to the front when something inside it was
                // activated; a visible but empty window returns false.
                bool result = window.Visibility == Visibility.Visible;
                // Items in a floating window are activated against the owning main manager, so
                // InternalActiveView is always set on that manager.
                RsDockingManager manager = window.WindowManager.Manager;
                if (result && ActivateItem(manager, window.Content as FrameworkElement))
                {
                    window.Activate();
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Activates the specified group into thr specified manager.
            /// </summary>
            /// <remarks>
            /// If the specified group is not visible or doesn't have an active view nothing
            /// happens.
            /// </remarks>
            /// <param name="manager">
            /// The docking manager that the specified group is located in.
            /// </param>
            /// <param name="group">
            /// The group that should be activate.
            /// </param>
            /// <returns>
            /// A value indicating whether the specified group was able to be activated.
            /// </returns>
            public static bool Activate(RsDockingManager manager, RsViewGroupControl group)
            {
                // Only the group's selected item is considered; other visible tabs in the same
                // group are not tried.
                if (group.Visibility == Visibility.Visible &&
                    group.SelectedItem is RsViewGroupItemControl selectedItem &&
                    Activate(selectedItem))
                {
                    // InternalActiveView is set only after the item passes the visibility check,
                    // so a collapsed selection leaves the active view unchanged.
                    manager.SetValue(RsDockingManager.InternalActiveViewProperty, selectedItem.View);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Activates a group excluding the starting child.
            /// </summary>
            /// <param name="manager">
            /// The manager that the group is located under.
            /// </param>
            /// <param name="group">
            /// The group that will be searched.
            /// </param>
            /// <returns>
            /// A value indicating whether an active group was found from the specified one
            /// excluding the specified child.
            /// </returns>
            public static bool ActivateFromRemovedView(RsDockingManager manager, RsViewGroupControl group)
            {
                if (Activate(manager, group))
                {
                    return true;
                }

                // The walk climbs from the group towards the root, trying siblings at each dock
                // level before moving further up.
                FrameworkElement parent = group.Parent as FrameworkElement;
                FrameworkElement child = group;
                while (parent != null)
                {
                    switch (parent)
                    {
                    // The child just climbed from is excluded because its subtree was already
                    // tried or holds the removed view.
                    case RsDockGroupControl container:
                        // When this container has no activatable sibling, the loop goes on to the
                        // next ancestor.
                        if(Activate(manager, container, child))
                        {
                            return true;
                        }
                        break;
                    // Reaching the manager means its whole docked tree failed, so only floating
                    // windows remain; the search ends here either way.
                    case RsDockingManager container:
                        foreach (RsDockingFloatingWindow window in container.WindowManager)
                        {
                            if (Activate(window))
                            {
                                return true;
                            }
                        }
                        return false;
                    // Starting inside a floating window, the main manager is tried first, then
                    // every other floating window; the originating window is skipped since its
                    // content already failed.
                    case RsDockingFloatingWindow window:
                        DockingWindowManager windowManager = window.WindowManager;
                        if (Activate(windowManager.Manager))
                        {
                            return true;
                        }

                        foreach (RsDockingFloatingWindow otherWindow in windowManager)
                        {
                            if (!ReferenceEquals(otherWindow, window) && Activate(otherWindow))
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                    child = parent;
                    parent = parent.Parent as FrameworkElement;
                }
                return false;
            }

            /// <summary>
            /// Determines whether the specified item can possibly be visible.
            /// </summary>
            /// <remarks>
            /// This method currently doesn't check the visible bounds of the specified item.
            /// </remarks>
            /// <param name="item">
            /// The item to test against.
            /// </param>
            /// <returns>
            /// A value indicating whether the specified item is visible.
            /// </returns>
            private static bool Activate(RsViewGroupItemControl item)
            {
                // Despite its name this only checks visibility; it does not focus or select
                // anything.
                if (item.Visibility != Visibility.Visible)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Activates the specified group into thr specified manager.
            /// </summary>
            /// <remarks>
            /// If the specified group is not visible or doesn't contain any active items nothing
            /// happens.
            /// </remarks>
            /// <param name="manager">
            /// The docking manager that the specified group is located in.
            /// </param>
            /// <param name="group">
            /// The group that should be activate.
            /// </param>
            /// <param name="exclude">
            /// The item to exclude from activation.
            /// </param>
            /// <returns>
            /// A value indicating whether the specified group was able to be activated.
            /// </returns>
            private static bool Activate(
                RsDockingManager manager, RsDockGroupControl group, FrameworkElement exclude)
            {
                if (group.Visibility == Visibility.Visible)
                {
                    // The cast in the foreach assumes every dock group item is a FrameworkElement;
                    // anything else throws InvalidCastException.
                    foreach (FrameworkElement item in group.Items)
                    {
                        // A null exclude matches nothing, so every item is tried.
                        if (!ReferenceEquals(item, exclude) && ActivateItem(manager, item))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Activates the specified item.
            /// </summary>
            /// <param name="manager">
            /// The manager the specified item is located in.
            /// </param>
            /// <param name="item">
            /// The item to activate.
            /// </param>
            /// <returns>
            /// A value indicating whether the specified was able to be activated.
            /// </returns>
            private static bool ActivateItem(RsDockingManager manager, UIElement item)
            {
                // Null and any other element type fall through to false.
                switch (item)
                {
                case RsDockGroupControl container:
                    return Activate(manager, container, null);
                case RsViewGroupControl container:
                    return Activate(manager, container);
                case RsAutoHideControl container:
                    // Auto-hide containers are transparent: their single child is activated in
                    // their place.
                    return ActivateItem(manager, container.Child);
                }
                return false;
            }
            #endregion Methods
        }

        /// <summary>
        /// Represents an implementation of the <see cref="IBookmarkLocation"/> interface.
        /// </summary>
        private class BookmarkLocation : IBookmarkLocation
        {
            #region Fields

            /// <summary>
            /// Private field for the <see cref="Bookmark"/> property.
            /// </summary>
            private readonly RsViewGroupItemBookmark _bookmark;

            /// <summary>
            /// Private field for the <see cref="Group"/> property.
            /// </summary>
            private readonly RsViewGroupControl _group;
            #endregion Fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="BookmarkLocation"/> class.
            /// </summary>
            /// <param name="group">
            /// The group the bookmark is located in.
            /// </param>
            /// <param name="bookmark">
            /// The bookmark.
            /// </param>
            public BookmarkLocation(RsViewGroupControl group, RsViewGroupItemBookmark bookmark)
            {
                _group = group;
                _bookmark = bookmark;
            }
            #endregion Constructors

            #region Properties

            /// <summary>
            /// Gets the bookmark.
            /// </summary>
            public RsViewGroupItemBookmark Bookmark
            {
                get { return _bookmark; }
            }

            /// <summary>
            /// Gets the group the bookmark is currently located in.
            /// </summary>
            public RsViewGroupControl Group
            {
                get { return _group; }
            }
            #endregion Properties
        }

        /// <summary>
        /// Represents a static class containing methods that can navigain around and edit the
        /// visual tree.
        /// </summary>
        protected static class VisualTree
        {
            #region Methods

            /// <summary>
            /// Finds the view inside the specified item that can possibly be contained inside a
            /// tabbed child.
            /// </summary>
            /// <param name="manager">
            /// The manager to search for the specified view.
            /// </param>
            /// <param name="view">
            /// The view to find.
            /// </param>
            /// <returns>
            /// The view location for the specified view; its members are null if not found.
            /// </returns>
            public static IViewLocation FindView(RsDockingManager manager, RsDockingView view)
            {
                // The first matching item wins; the order is the manager's tree first, then
                // floating windows.
                foreach (RsViewGroupControl group in GetGroups(manager))
                {
                    foreach (object groupItem in group.Items)
                    {
                        RsViewGroupItemControl item = groupItem as RsViewGroupItemControl;
                        // A null view would match any non-view entry such as a bookmark, because
                        // item is then null and item?.View is null.
                        if (item?.View == view)
                        {
                            return new FindViewResultStruct(group, item);
                        }
                    }
                }
                return new FindViewResultStruct(null, null);
            }

            /// <summary>
            /// Finds the view with the specified identifier.
            /// </summary>
            /// <param name="manager">
            /// The manager to search for the specified view.
            /// </param>
            /// <param name="id">
            /// The identifier of the view to find.
            /// </param>
            /// <returns>
            /// The view location for the specified id; its members are null if not found.
            /// </returns>
            public static IViewLocation FindView(RsDockingManager manager, string id)
            {
                // A null id returns the empty location at once, since id.Equals cannot be called
                // on null.
                if (id == null)
                {
                    return new FindViewResultStruct(null, null);
                }

                foreach (RsViewGroupControl group in GetGroups(manager))
                {
                    foreach (object groupItem in group.Items)
                    {
                        RsViewGroupItemControl item = groupItem as RsViewGroupItemControl;
                        // Equals is called on id, so entries without a view or layout id simply
                        // fail to match instead of throwing.
                        if (id.Equals(item?.View?.LayoutId))
                        {
                            return new FindViewResultStruct(group, item);
                        }
                    }
                }
                return new FindViewResultStruct(null, null);
            }

            /// <summary>
            /// Gets a list containing all the bookmark locations found in the specified manager.
            /// </summary>
            /// <param name="manager">
            /// The manager to find the bookmarks for.
            /// </param>
            /// <returns>
            /// A list containing all the bookmark locations found in the specified manager.
            /// </returns>
            public static IBookmarkLocation[] GetBookmarks(RsDockingManager manager)
            {
                List<IBookmarkLocation> locations = new List<IBookmarkLocation>();
                foreach (RsViewGroupControl group in GetGroups(manager))
                {
                    foreach (object groupItem in group.Items)
                    {
                        RsViewGroupItemBookmark bookmark;
                        if ((bookmark = groupItem as RsViewGroupItemBookmark) != null)
                        {
                            locations.Add(new BookmarkLocation(group, bookmark));
                        }
                    }
                }
                // A snapshot array is returned so callers can remove bookmarks from groups while
                // iterating over it.
                return locations.ToArray();
            }

            /// <summary>
            /// Gets a list containing all the <see cref="RsViewGroupControl"/> instances found both
            /// in the specified manager and any floating windows belonging to it.
            /// </summary>
            /// <param name="manager">
            /// The manager to find the tabbed child items for.
            /// </param>
            /// <returns>
            /// The list containing all the <see cref="RsViewGroupControl"/> instances found both
            /// in the specified manager and any floating windows belonging to it.
            /// </returns>
            public static IEnumerable<RsViewGroupControl> GetGroups(RsDockingManager manager)
            {
                // This is a lazy iterator; changing groups during enumeration can throw, so
                // callers that edit Items must not modify the collection being enumerated.
                foreach (RsViewGroupControl group in GetGroupsFromItem(manager.VisualChild))
                {
                    yield return group;
                }

                // Floating window groups always come after the manager's docked groups in the
                // sequence.
                foreach (RsDockingFloatingWindow window in manager.WindowManager)
                {
                    foreach (RsViewGroupControl group in GetGroups(window))
                    {
                        yield return group;
                    }
                }
            }

            /// <summary>
            /// Gets a list containing all the <see cref="RsViewGroupControl"/> instances found
            /// inside the specified floating window.
            /// </summary>
            /// <param name="window">
            /// The floating window to find the tabbed child items for.
            /// </param>
            /// <returns>
            /// The list containing all the <see cref="RsViewGroupControl"/> instances found inside
            /// the specified floating window.
            /// </returns>
            public static IEnumerable<RsViewGroupControl> GetGroups(RsDockingFloatingWindow window)
            {
                // Content that is not a UIElement, including null, yields an empty sequence.
                return GetGroupsFromItem(window.Content as UIElement);
            }

            /// <summary>
            /// Gets a list containing all the <see cref="RsViewGroupControl"/> instances found in
            /// the specified docking manager excluing any that might be located inside any floating
            /// windows in that manager.
            /// </summary>
            /// <param name="manager">
            /// The manager to find the tabbed child items for.
            /// </param>
            /// <returns>
            /// The list containing all the <see cref="RsViewGroupControl"/> instances found in the
            /// specified manager excluing any that might be located inside any floating windows in
            /// the specified manager.
            /// </returns>
            public static IEnumerable<RsViewGroupControl> GetGroupsExcludingFloating(RsDockingManager manager)
            {
                foreach (RsViewGroupControl group in GetGroupsFromItem(manager.VisualChild))
                {
                    yield return group;
                }
            }

            /// <summary>
            /// Gets a list containing all the <see cref="RsViewGroupControl"/> instances found in
            /// the specified docking manager excluing any that might be located inside any floating
            /// windows in that manager.
            /// </summary>
            /// <param name="manager">
            /// The manager to find the tabbed child items for.
            /// </param>
            /// <returns>
            /// The list containing all the <see cref="RsViewGroupControl"/> instances found in the
            /// specified manager excluing any that might be located inside any floating windows in
            /// the specified manager.
            /// </returns>
            public static IEnumerable<RsViewGroupControl> GetGroupsOnlyInManager(RsDockingManager manager)
            {
                foreach (RsViewGroupControl group in GetGroupsFromItem(manager.VisualChild))
                {
                    yield return group;
                }
            }

            /// <summary>
            /// Resolves the item inside a tab group and updates the visibility.
            /// </summary>
            /// <param name="group">
            /// The tab group to resolve.
            /// </param>
            public static void Resolve(RsViewGroupControl group)
            {
                // The cast assumes each group item is a FrameworkElement; one visible item is
                // enough to keep the group visible.
                foreach (object groupItem in group.Items)
                {
                    if (((FrameworkElement)groupItem).Visibility == Visibility.Visible)
                    {
                        group.Visibility = Visibility.Visible;
                        // The parent is resolved as well because it may have been collapsed while
                        // this group was hidden.
                        ResolveParent(group);
                        return;
                    }
                }

                // Groups that cannot collapse stay as they are even with no visible items.
                if (DockingProperties.GetCanCollapse(group))
                {
                    group.Visibility = Visibility.Collapsed;
                    // An empty group is removed from the tree outright, while a group holding only
                    // hidden items is kept collapsed so those items survive.
                    if (group.Items.Count == 0)
                    {
                        RemoveFromParent(group);
                    }
                    else
                    {
                        ResolveParent(group);
                    }
                }
            }

            /// <summary>
            /// Replaces the specified tab group with the specified dock group in its parent.
            /// </summary>
            /// <param name="child">
            /// The item that should be swapped out with the new group.
            /// </param>
            /// <param name="group">
            /// The new group that will replace the specified child in the parent dock container.
            /// </param>
            public static void Swap(RsViewGroupControl child, RsDockGroupControl group)
            {
                // The walk skips ancestors of other types until a known container is found; if
                // none is found nothing changes.
                for (FrameworkElement current = child.Parent as FrameworkElement;
                current != null;
                current = current.Parent as FrameworkElement)
                {
                    switch (current)
                    {
                    case RsDockGroupControl container:
                        {
                            // Removing and inserting at the same index keeps the new group in the
                            // position of the old child.
                            int i = container.Items.IndexOf(child);
                            container.Items.RemoveAt(i);
                            container.Items.Insert(i, group);
                            return;
                        }
                    case RsAutoHideControl container:
                        {
                            // Clearing first detaches the old child, so the new group is not
                            // rejected for still having a logical parent.
                            container.Child = null;
                            container.Child = group;
                            return;
                        }
                    case RsDockingFloatingWindow container:
                        {
                            container.Content = null;
                            container.Content = group;
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the collection of <see cref="RsViewGroupControl"/> instances that can be found
            /// in the specified group.
            /// </summary>
            /// <param name="group">
            /// The group to search.
            /// </param>
            /// <returns>
            /// The collection of <see cref="RsViewGroupControl"/> instances that can be found in
            /// the specified group.
            /// </returns>
            private static IEnumerable<RsViewGroupControl> GetGroups(RsDockGroupControl group)
            {
                // Nesting is flattened depth-first, in item order.
                foreach (FrameworkElement item in group.Items)
                {
                    foreach (RsViewGroupControl child in GetGroupsFromItem(item))
                    {
                        yield return child;
                    }
                }
            }

            /// <summary>
            /// Gets the <see cref="RsViewGroupControl"/> instances that can be found in the
            /// specified generic item.
            /// </summary>
            /// <param name="item">
            /// The item to search.
            /// </param>
            /// <returns>
            /// The collection <see cref="RsViewGroupControl"/> instances found in the specified
            /// generic item.
            /// </returns>
            private static IEnumerable<RsViewGroupControl> GetGroupsFromItem(UIElement item)
            {
                switch (item)
                {
                case RsAutoHideControl container:
                    return GetGroupsFromItem(container.Child);
                case RsViewGroupControl container:
                    return new RsViewGroupControl[] { container };
                case RsDockGroupControl container:
                    return GetGroups(container);
                }
                // Unknown element types and null contribute no groups.
                return Array.Empty<RsViewGroupControl>();
            }

            /// <summary>
            /// Removes the specified child element from its parent, if possible, and resolves
            /// upwards.
            /// </summary>
            /// <param name="child">
            /// The child element to remove.
            /// </param>
            private static void RemoveFromParent(FrameworkElement child)
            {
                for (FrameworkElement current = child.Parent as FrameworkElement;
                current != null;
                current = current.Parent as FrameworkElement)
                {
                    switch (current)
                    {
                    case RsDockGroupControl container:
                        // After removal the container itself is resolved, which can cascade
                        // upward, e.g. a dock group left with one item is replaced by that item.
                        container.Items.Remove(child);
                        ResolveParentCore(current);
                        return;
                    case RsAutoHideControl container:
                        container.Child = null;
                        ResolveParentCore(current);
                        return;
                    case RsDockingFloatingWindow container:
                        // Emptying the window's content lets its Resolve close the window when it
                        // can collapse.
                        container.Content = null;
                        ResolveParentCore(container);
                        return;
                    }
                }
            }

            /// <summary>
            /// Replaces the old child element with the new child element.
            /// </summary>
            /// <param name="oldChild">
            /// The child to find and replace.
            /// </param>
            /// <param name="newChild">
            /// The new child that will be placed into the parent.
            /// </param>
            private static void ReplaceChild(FrameworkElement oldChild, FrameworkElement newChild)
            {
                for (FrameworkElement current = oldChild.Parent as FrameworkElement;
                current != null;
                current = current.Parent as FrameworkElement)
                {
                    switch (current)
                    {
                    case RsAutoHideControl container:
                        // Replacing the child directly is enough here since the auto-hide
                        // container holds only one child.
                        container.Child = newChild;
                        return;
                    case RsDockGroupControl container:
                        {
                            int i = container.Items.IndexOf(oldChild);
                            // The splitter length is copied so the new child keeps the space the
                            // old one had in the panel.
                            SplitterStackPanelLength length = RsSplitterStackPanel.GetLength(oldChild);
                            RsSplitterStackPanel.SetLength(newChild, length);
                            // The new child is inserted after the old one before the old one is
                            // removed, so i stays the correct index for the removal.
                            container.Items.Insert(i + 1, newChild);
                            container.Items.RemoveAt(i);
                            return;
                        }
                    case RsDockingFloatingWindow container:
                        container.Content = newChild;
                        return;
                    }
                }
            }

            /// <summary>
            /// Resolves the item inside a floating window and updates the visibility.
            /// </summary>
            /// <param name="window">
            /// The floating window to resolve.
            /// </param>
            private static void Resolve(RsDockingFloatingWindow window)
            {
                if (window.Content is FrameworkElement content &&
                    content.Visibility == Visibility.Visible)
                {
                    window.Visibility = Visibility.Visible;
                    return;
                }

                // Non-collapsible windows stay as they are even with hidden or missing content.
                if (DockingProperties.GetCanCollapse(window))
                {
                    // A window without content is closed; one whose content is only hidden is
                    // collapsed and can be shown again.
                    if (window.Content == null)
                    {
                        window.Close();
                        return;
                    }
                    window.Visibility = Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Resolves the item inside a dock group and updates the visibility.
            /// </summary>
            /// <param name="group">
            /// The docking group to resolve.
            /// </param>
            private static void Resolve(RsDockGroupControl group)
            {
                // An empty group that cannot collapse is left empty in place.
                if (group.Items.Count == 0)
                {
                    if (DockingProperties.GetCanCollapse(group))
                    {
                        RemoveFromParent(group);
                    }
                    return;
                }

                // A dock group with a single item is redundant, so it is dissolved and the item
                // takes its place and size in the parent.
                if (group.Items.Count == 1)
                {
                    FrameworkElement item = (FrameworkElement)group.Items[0];
                    // The item is detached from this group before ReplaceChild adds it to the
                    // parent, as an element can only have one logical parent.
                    group.Items.Remove(item);
                    ReplaceChild(group, item);
                    // The item, now in the parent, resolves its new parent, which may itself be
                    // dissolved in turn.
                    ResolveParent(item);
                    return;
                }

                foreach (object groupItem in group.Items)
                {
                    if (((FrameworkElement)groupItem).Visibility == Visibility.Visible)
                    {
                        group.Visibility = Visibility.Visible;
                        return;
                    }
                }

                if (DockingProperties.GetCanCollapse(group))
                {
                    group.Visibility = Visibility.Collapsed;
                    ResolveParent(group);
                }
            }

            /// <summary>
            /// Resolves the parent that contains the specified child.
            /// </summary>
            /// <param name="child">
            /// The child whose parent should be resolved.
            /// </param>
            private static void ResolveParent(FrameworkElement child)
            {
                // Only the nearest dock group or floating window ancestor is resolved; auto-hide
                // containers are passed through.
                for (FrameworkElement current = child.Parent as FrameworkElement;
                current != null;
                current = current.Parent as FrameworkElement)
                {
                    switch (current)
                    {
                    case RsDockGroupControl container:
                        Resolve(container);
                        return;
                    case RsDockingFloatingWindow container:
                        Resolve(container);
                        return;
                    }
                }
                // Reached only when no dock group or window ancestor exists; the direct parent is
                // then not one of those types either, so this call does nothing.
                ResolveParentCore(child.Parent as FrameworkElement);
            }

            /// <summary>
            /// Resolves the specified parent item.
            /// </summary>
            /// <param name="parent">
            /// The parent to resolve.
            /// </param>
            private static void ResolveParentCore(FrameworkElement parent)
            {
                switch (parent)
                {
                case RsDockGroupControl container:
                    Resolve(container);
                    break;
                case RsDockingFloatingWindow container:
                    Resolve(container);
                    break;
                }
            }
            #endregion Methods

            #region Structures

            /// <summary>
            /// Represents an implementation of the <see cref="IViewLocation"/> interface as a
            /// structure.
            /// </summary>
            private struct FindViewResultStruct : IViewLocation
            {
                #region Constructors

                /// <summary>
                /// Initializes a new instance of the <see cref="FindViewResultStruct"/> struct.
                /// </summary>
                /// <param name="group">
                /// The <see cref="RsViewGroupControl"/> instance that the <paramref name="item"/>
                /// belongs to.
                /// </param>
                /// <param name="item">
                /// The <see cref="RsViewGroupItemControl"/> that represents a view.
                /// </param>
                public FindViewResultStruct(RsViewGroupControl group, RsViewGroupItemControl item)
                {
                    Group = group;
                    Item = item;
                }
                #endregion Constructors

                #region Properties

                /// <summary>
                /// Gets the group control the <see cref="Item"/> is located in.
                /// </summary>
                public RsViewGroupControl Group { get; }

                /// <summary>
                /// Gets the item representing a view in the current visual tree.
                /// </summary>
                public RsViewGroupItemControl Item { get; }
                #endregion Properties
            }
            #endregion Structures
        }

        /// <summary>
        /// When implemented represents the location of a specific view.
        /// </summary>
        protected interface IViewLocation
        {
            #region Properties

            /// <summary>
            /// Gets the group control the <see cref="Item"/> is located in.
            /// </summary>
            RsViewGroupControl Group { get; }

            /// <summary>
            /// Gets the item representing a view in the current visual tree.
            /// </summary>
            RsViewGroupItemControl Item { get; }
            #endregion Properties
        }
        #endregion Classes
    }
}
