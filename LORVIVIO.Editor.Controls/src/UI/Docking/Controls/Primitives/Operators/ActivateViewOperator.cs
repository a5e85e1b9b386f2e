using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Provides methods for creating operators that can activate different
    /// places in the view hierarchy.
    /// </summary>
    internal static class ActivateViewOperator
    {
        /// <summary>
        /// Creates an operator the clears the selection so that nothing gets activated.
        /// </summary>
        /// <param name="manager">The manager that manages the associated views.</param>
        /// <returns>The view operator that can be used to provide this functionality.</returns>
        public static ViewOperator Clear(RsDockingManager manager)
        {
            return new ClearOperator(manager);
        }

        /// <summary>
        /// Creates an operator the activates a view in the main manager or in any floating window.
        /// </summary>
        /// <param name="manager">The manager that manages the associated views.</param>
        /// <returns>The view operator that can be used to provide this functionality.</returns>
        public static ViewOperator InManagerOrFloatingWindows(RsDockingManager manager)
        {
            return new ManagerOperator(manager, true);
        }

        /// <summary>
        /// Creates an operator the activates a view in the specific window.
        /// </summary>
        /// <param name="window">The target window that should have a view activated.</param>
        /// <returns>The view operator that can be used to provide this functionality.</returns>
        public static ViewOperator InWindow(RsDockingFloatingWindow window)
        {
            return new WindowOperator(window);
        }

        /// <summary>
        /// Creates an operator the activates a view in the main manager only.
        /// </summary>
        /// <param name="manager">The manager that manages the associated views.</param>
        /// <returns>The view operator that can be used to provide this functionality.</returns>
        public static ViewOperator OnlyInManager(RsDockingManager manager)
        {
            return new ManagerOperator(manager, false);
        }

        /// <summary>
        /// Creates an operator the activates a specific view.
        /// </summary>
        /// <param name="manager">The manager that manages the associated views.</param>
        /// <param name="item">The item pointing to the view that should be activated.</param>
        /// <returns>The view operator that can be used to provide this functionality.</returns>
        public static ScopedViewOperator SpecificView(
            RsDockingManager manager, RsViewGroupItemControl item)
        {
            return new SpecificViewOperator(manager, item);
        }

        /// <summary>
        /// Represents an operator that activates a view using the provided information.
        /// </summary>
        private abstract class BaseOperator : ViewOperator
        {
            /// <summary>
            /// Gets the docking manager whose groups should be activated.
            /// </summary>
            protected abstract RsDockingManager Manager { get; }

            /// <summary>
            /// Gets a collection of view groups that should have a view activated.
            /// </summary>
            /// <returns>The collection of view groups.</returns>
            protected abstract IEnumerable<RsViewGroupControl> GetGroups();

            /// <summary>
            /// Performs the operators associated action.
            /// </summary>
            public override void Execute()
            {
                // The whole search runs inside one scoped operation on the manager, so every
                // activation attempt below, including the final fallback, happens within that
                // single scope.
                using (this.Manager.StartScopedViewOperation(this))
                {
                    // If there are no active views we will fall back to the first group in the
                    // groups, we don't need to look up the item at all.
                    RsViewGroupControl fallback = null;
                    // This is the full group list; it is only narrowed to candidates when an
                    // active view exists, and otherwise every visible group is tried in order.
                    IEnumerable<RsViewGroupControl> groups = this.GetGroups();

                    // If the active view is not null we have the best case. We want to choose the
                    // first view group that contains the same kind of item and active to select
                    if (Manager.ActiveView != null)
                    {
                        List<RsViewGroupControl> candidates = new List<RsViewGroupControl>();
                        // The groups are enumerated a second time here rather than reusing the
                        // first sequence, so GetGroups must be able to return the same set on
                        // repeated calls.
                        var targets = this.GetGroups();
                        foreach (var group in targets)
                        {
                            if (group.Visibility != System.Windows.Visibility.Visible)
                            {
                                continue;
                            }

                            // Only groups whose selected item is a view item become candidates;
                            // groups with nothing selected, or a bookmark selected, are dropped
                            // from the second pass.
                            if (group.SelectedItem is RsViewGroupItemControl item)
                            {
                                candidates.Add(group);
                                // The first visible group whose selected item reports itself as
                                // active wins, and focus moves into its content only if activation
                                // succeeded.
                                if (item.IsActive)
                                {
                                    if (Activator.Activate(this.Manager, group))
                                    {
                                        SetFocusOnContent(item);
                                        return;
                                    }
                                }
                            }
                        }

                        // When no active item could be activated, the second pass is limited to
                        // groups that had a selected item, so empty groups are never chosen while
                        // a view is active.
                        groups = candidates;
                    }

                    // If we don't have a active view or couldn't select a view from candidate
                    // selections jut activate the first group available.
                    foreach (var group in groups)
                    {
                        if (group.Visibility != System.Windows.Visibility.Visible)
                        {
                            continue;
                        }

                        // The first visible group is remembered, so that if every activation
                        // attempt fails it is still forced once more below.
                        fallback = fallback ?? group;
                        if (Activator.Activate(this.Manager, group))
                        {
                            return;
                        }
                    }

                    // With no visible group at all the fallback stays null and nothing is
                    // activated.
                    if (fallback != null)
                    {
                        Activator.Activate(this.Manager, fallback);
                    }
                }
            }
        }

        /// <summary>
        /// Represents an operator the clears the selection so that nothing gets activated.
        /// </summary>
        private class ClearOperator : ViewOperator
        {
            /// <summary>
            /// The active manager that will get it's selection cleared.
            /// </summary>
            private readonly RsDockingManager _manager;

            /// <summary>
            /// Initializes a new instance of the <see cref="ClearOperator"/> class.
            /// </summary>
            /// <param name="manager">The manager that provides the active view.</param>
            public ClearOperator(RsDockingManager manager)
            {
                this._manager = manager;
            }

            /// <summary>
            /// Performs the operators associated action.
            /// </summary>
            public override void Execute()
            {
                using (this._manager.StartScopedViewOperation(this))
                {
                    // Clearing the internal active view property is all this does; group
                    // selections are left untouched.
                    this._manager.SetValue(
                        RsDockingManager.InternalActiveViewProperty, null);
                }
            }
        }

        /// <summary>
        /// Represents an operator that activates a view in the main manager or in any floating
        /// window.
        /// </summary>
        private class ManagerOperator : BaseOperator
        {
            /// <summary>
            /// A value indicating whether floating windows should be included.
            /// </summary>
            private readonly bool _includeFloatingWindows;

            /// <summary>
            /// The active manager containing the active associated views.
            /// </summary>
            private readonly RsDockingManager _manager;

            /// <summary>
            /// Initializes a new instance of the <see cref="ManagerOperator"/> class.
            /// </summary>
            /// <param name="manager">The manager that manages the associated views.</param>
            /// <param name="includeFloatingWindows">
            /// A value indicating whether floating windows should also be used as potential
            /// activation targets.
            /// </param>
            public ManagerOperator(RsDockingManager manager, bool includeFloatingWindows)
            {
                this._manager = manager;
                this._includeFloatingWindows = includeFloatingWindows;
            }

            /// <summary>
            /// Gets the docking manager whose groups should be activated.
            /// </summary>
            protected override RsDockingManager Manager
            {
                get { return this._manager; }
            }

            /// <summary>
            /// Gets a collection of view groups that should have a view activated.
            /// </summary>
            /// <returns>The collection of view groups.</returns>
            protected override IEnumerable<RsViewGroupControl> GetGroups()
            {
                if (this._includeFloatingWindows)
                {
                    // With floating windows included, the lookup walks the manager and its
                    // floating windows; otherwise only groups hosted directly in the manager are
                    // returned.
                    return VisualTree.GetGroups(this._manager);
                }

                return VisualTree.GetGroupsOnlyInManager(this._manager);
            }
        }

        /// <summary>
        /// Represents an operator that activates a specific view.
        /// </summary>
        private class SpecificViewOperator : ScopedViewOperator
        {
            /// <summary>
            /// The item whose view should be activated.
            /// </summary>
            private readonly RsViewGroupItemControl _item;

            /// <summary>
            /// The active manager that will get it's selection cleared.
            /// </summary>
            private readonly RsDockingManager _manager;

            /// <summary>
            /// Initializes a new instance of the <see cref="SpecificViewOperator"/> class.
            /// </summary>
            /// <param name="manager">The manager that manages the associated views.</param>
            public SpecificViewOperator(
                RsDockingManager manager, RsViewGroupItemControl item)
                : base(manager)
            {
                this._item = item;
                this._manager = manager;
            }

            /// <summary>
            /// Provides the customized operation logic for this operator.
            /// </summary>
            protected override void ExecuteOverride()
            {
                // The view is looked up again from the manager instead of using the item directly,
                // so an item that has been removed from the tree is ignored.
                var location = VisualTree.FindView(this._manager, this._item.View);
                // A view that cannot be found, or has no item, is a silent no-op, and no group is
                // activated.
                if (location?.Item == null)
                {
                    return;
                }

                // The selection is only assigned when it differs, which avoids raising a selection
                // change for a group that already shows the item.
                if (location.Group.SelectedItem != location.Item)
                {
                    location.Group.SelectedItem = location.Item;
                }

                Activator.Activate(this._manager, location.Group);
            }
        }

        /// <summary>
        /// Represents an operator the activates a view in the specific window.
        /// </summary>
        private class WindowOperator : BaseOperator
        {
            /// <summary>
            /// The active window containing the active associated views.
            /// </summary>
            private readonly RsDockingFloatingWindow _window;

            /// <summary>
            /// Initializes a new instance of the <see cref="WindowOperator"/> class.
            /// </summary>
            /// <param name="window">The window that should be activated.</param>
            public WindowOperator(RsDockingFloatingWindow window)
            {
                this._window = window;
            }

            /// <summary>
            /// Gets the docking manager whose groups should be activated.
            /// </summary>
            protected override RsDockingManager Manager
            {
                // The manager is reached through the window each time this is read, so the window
                // must still be attached to a window manager when the operator executes.
                get { return this._window.WindowManager.Manager; }
            }

            /// <summary>
            /// Gets a collection of view groups that should have a view activated.
            /// </summary>
            /// <returns>The collection of view groups.</returns>
            protected override IEnumerable<RsViewGroupControl> GetGroups()
            {
                return VisualTree.GetGroups(this._window);
            }
        }
    }
}
