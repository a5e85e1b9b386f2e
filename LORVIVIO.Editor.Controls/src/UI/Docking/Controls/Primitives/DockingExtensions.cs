using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Contains extension methods for LORVIVIO controls that can manage themselves within a
    /// docking system.
    /// </summary>
    internal static class DockingExtensions
    {
        #region Methods
        /// <summary>
        /// Attempts to activate this container or any view in this container.
        /// </summary>
        /// <param name="container">
        /// The container that is to be activated.
        /// </param>
        /// <returns>
        /// True if this container could be made active or passed the request
        /// to a child to be made active; otherwise, false.
        /// </returns>
        internal static bool Activate(this IDockingContainerControl container)
        {
            // The whole subtree is flattened once, so both checks below walk the same snapshot of
            // controls.
            IReadOnlyList<IDockingControl> controls = GetAllControls(container);
            // If any view is already active, the request succeeds without changing focus.
            if (controls.OfType<IDockingViewControl>().Any(v => v.IsActive))
            {
                return true;
            }

            foreach (IDockingControl control in controls)
            {
                RsViewGroupControl group = control as RsViewGroupControl;
                // Groups are tried in depth-first order and the first that activates wins; if none
                // does, the result is false.
                if (group != null && group.Activate())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets all the drop areas managed by the specified container.
        /// </summary>
        /// <param name="container">
        /// The container that is to be checked.
        /// </param>
        /// <returns>
        /// The collection of all drop areas managed by the specified container.
        /// </returns>
        internal static IReadOnlyList<IDropArea> GetAllDropAreas(this IDockingContainerControl container)
        {
            IReadOnlyList<IDockingControl> controls = GetAllControls(container);
            List<IDropArea> dropAreas = new List<IDropArea>();
            foreach (IDockingControl control in controls)
            {
                IDropArea dropArea = control as IDropArea;
                if (dropArea != null)
                {
                    dropAreas.Add(dropArea);
                }
            }

            return dropAreas;
        }

        /// <summary>
        /// Gets all the views managed by the specified container.
        /// </summary>
        /// <param name="container">
        /// The container that is to be checked.
        /// </param>
        /// <returns>
        /// The collection of all views managed by the specified container.
        /// </returns>
        internal static IReadOnlyList<IDockingViewControl> GetAllViews(this IDockingContainerControl container)
        {
            List<IDockingViewControl> views = new List<IDockingViewControl>();
            // The container itself is not included, only its descendants.
            foreach (IDockingControl child in container.GetChildren())
            {
                GetViewControls(child, views);
            }

            return views;
        }

        /// <summary>
        /// Returns the root docking container control that contains the specified control.
        /// </summary>
        /// <param name="control">
        /// The control to find the root container for.
        /// </param>
        /// <returns>
        /// The root docking container control that manages the specified control or null
        /// if one could not be found.
        /// </returns>
        internal static IDockingContainerControl GetContainer(this IDockingControl control)
        {
            // Walks up DockingParent links until it reaches a container; a control with no
            // container ancestor yields null.
            if (control == null)
            {
                return null;
            }

            IDockingContainerControl container = control.DockingParent as IDockingContainerControl;
            if (container != null)
            {
                return container;
            }

            IDockingControl parent = control.DockingParent as IDockingControl;
            if (parent != null)
            {
                return parent.GetContainer();
            }

            return null;
        }

        /// <summary>
        /// Removes all the bookmarks that match the specified collection of guids from
        /// the specified container.
        /// </summary>
        /// <param name="container">
        /// The container that is to be checked and have the bookmarks
        /// removed.
        /// </param>
        /// <param name="ids">
        /// The collection of identifier that represent bookmarks that should be removed.
        /// </param>
        internal static void RemoveBookmarks(this IDockingContainerControl container, HashSet<System.Guid> ids)
        {
            // The list is built before any removal, so removing children does not disturb this
            // enumeration.
            IReadOnlyList<IDockingViewControl> views = container.GetAllViews();
            foreach (IDockingViewControl view in views)
            {
                // Only bookmark placeholders are removed; real views with a matching identifier
                // are kept.
                if (view is RsViewGroupItemBookmark && ids.Contains(view.Id))
                {
                    view.DockingParent.RemoveChild(view);
                }
            }
        }

        /// <summary>
        /// Gets all the controls managed by the specified container.
        /// </summary>
        /// <param name="container">
        /// The container that is to be checked.
        /// </param>
        /// <returns>
        /// The collection of all controls managed by the specified container.
        /// </returns>
        private static IReadOnlyList<IDockingControl> GetAllControls(IDockingContainerControl container)
        {
            List<IDockingControl> controls = new List<IDockingControl>();
            foreach (IDockingControl child in container.GetChildren())
            {
                GetControls(child, controls);
            }

            return controls;
        }

        /// <summary>
        /// Adds the specified control and all of its descendants to the specified list.
        /// </summary>
        /// <param name="root">
        /// The control to start from.
        /// </param>
        /// <param name="controls">
        /// The list the controls are added to.
        /// </param>
        /// <returns>
        /// The specified list.
        /// </returns>
        private static IReadOnlyList<IDockingControl> GetControls(IDockingControl root, List<IDockingControl> controls)
        {
            // Parents are added before their children, giving a depth-first pre-order.
            controls.Add(root);
            IDockingParentControl parent = root as IDockingParentControl;
            if (parent != null)
            {
                foreach (IDockingControl child in parent.GetChildren())
                {
                    GetControls(child, controls);
                }
            }

            return controls;
        }

        /// <summary>
        /// Adds the specified control and all of its descendants that are views to the
        /// specified list.
        /// </summary>
        /// <param name="root">
        /// The control to start from.
        /// </param>
        /// <param name="controls">
        /// The list the views are added to.
        /// </param>
        /// <returns>
        /// The specified list.
        /// </returns>
        private static IReadOnlyList<IDockingViewControl> GetViewControls(
            IDockingControl root, List<IDockingViewControl> controls)
        {
            IDockingViewControl view = root as IDockingViewControl;
            if (view != null)
            {
                controls.Add(view);
            }

            IDockingParentControl parent = root as IDockingParentControl;
            if (parent != null)
            {
                foreach (IDockingControl child in parent.GetChildren())
                {
                    GetViewControls(child, controls);
                }
            }

            return controls;
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
