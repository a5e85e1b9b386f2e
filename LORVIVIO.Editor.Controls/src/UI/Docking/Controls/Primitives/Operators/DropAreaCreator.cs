using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents a base operator that help with the task of creating drop targets.
    /// </summary>
    internal abstract class DropAreaCreator : ViewOperator
    {
        /// <summary>
        /// The private reference to the collection of drop targets that was created;
        /// </summary>
        private readonly List<IDropArea> _areas;

        /// <summary>
        /// Initializes a new instance of the <see cref="DropAreaCreator"/> class.
        /// </summary>
        protected DropAreaCreator()
        {
            this._areas = new List<IDropArea>();
        }

        /// <summary>
        /// Gets the drop areas that were created.
        /// </summary>
        public IDropArea[] Areas
        {
            // A copy is returned on each read, so callers cannot change the internal list, and the
            // result is empty until Execute has run.
            get { return this._areas.ToArray(); }
        }

        /// <summary>
        /// Gets the group that has been dropped.
        /// </summary>
        protected abstract RsViewGroupControl DroppedGroup { get; }

        /// <summary>
        /// Gets the manager that the dropped group has been added to.
        /// </summary>
        protected abstract RsDockingManager Manager { get; }

        /// <summary>
        /// Performs the operators associated action.
        /// </summary>
        public sealed override void Execute()
        {
            // Bookmarks are gathered from every group, hidden ones included, so each drop target
            // can clean up bookmarks anywhere in the layout, not just in visible groups.
            List<IBookmarkLocation> bookmarks = new List<IBookmarkLocation>();
            RsViewGroupControl[] groups = this.GetGroups().ToArray();
            foreach (var group in groups)
            {
                foreach (object item in group.Items)
                {
                    if (item is RsViewGroupItemBookmark bookmark)
                    {
                        bookmarks.Add(new BookmarkLocation(group, bookmark));
                    }
                }
            }

            DropAreaCreationArgs args = new DropAreaCreationArgs()
            {
                Manager = this.Manager,
                Dropped = this.DroppedGroup,
                Bookmarks = bookmarks.ToArray()
            };
            // Container areas are added before the group areas, so they come first in the Areas
            // array.
            this._areas.AddRange(this.CreateContainerAreas(args));
            foreach (var group in groups)
            {
                // Hidden groups still contribute bookmarks above but never receive a drop area of
                // their own.
                if (group.Visibility != System.Windows.Visibility.Visible)
                {
                    continue;
                }

                IDropArea area = new GroupDropArea(group, args);
                if (area != null)
                {
                    this._areas.Add(area);
                }
            }
        }

        /// <summary>
        /// Creates the drop areas that are provided by the containers rather than the groups.
        /// </summary>
        /// <param name="arguments">
        /// Additional context surrounding the creation of the drop areas.
        /// </param>
        /// <returns>The collection of container drop areas.</returns>
        protected abstract IEnumerable<IDropArea> CreateContainerAreas(DropAreaCreationArgs arguments);

        /// <summary>
        /// Gets a collection of view groups that can act as drop areas.
        /// </summary>
        /// <returns>The collection of view groups.</returns>
        protected abstract IEnumerable<RsViewGroupControl> GetGroups();

        /// <summary>
        /// Represents a view group that contains a drop area together with a bookmark located in
        /// the group.
        /// </summary>
        protected class BookmarkLocation : IBookmarkLocation
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="BookmarkLocation"/> class.
            /// </summary>
            /// <param name="group">
            /// The view group that provides the context which the bookmark sits in.
            /// </param>
            /// <param name="bookmark">The bookmark that was found within the group.</param>
            public BookmarkLocation(RsViewGroupControl group, RsViewGroupItemBookmark bookmark)
            {
                this.Bookmark = bookmark;
                this.Group = group;
            }

            /// <summary>
            /// Gets the bookmark that was found within the group.
            /// </summary>
            public RsViewGroupItemBookmark Bookmark { get; }

            /// <summary>
            /// Gets the view group that provides the context which the bookmark sits in.
            /// </summary>
            public RsViewGroupControl Group { get; }
        }

        /// <summary>
        /// Represents a drop area that describes a group as a potential drop target and the sub
        /// drop targets within that group.
        /// </summary>
        private class GroupDropArea : IDropArea
        {
            /// <summary>
            /// The drop group this view is associated with.
            /// </summary>
            private readonly RsViewGroupControl _group;

            /// <summary>
            /// The collection of targets this view provides.
            /// </summary>
            private readonly IDropTarget[] _targets;

            /// <summary>
            /// Initializes a new instance of the <see cref="GroupDropArea"/> class.
            /// </summary>
            /// <param name="group">The group this instance is associated with.</param>
            /// <param name="arguments">
            /// Additional context surrounding the creation of this drop area.
            /// </param>
            public GroupDropArea(RsViewGroupControl group, DropAreaCreationArgs arguments)
            {
                this._group = group;
                this._targets = CreateTargets(group, arguments);
            }

            /// <summary>
            /// Calculates the screen bounds of this drop area.
            /// </summary>
            /// <returns>The screen bounds of this drop area.</returns>
            Rect IDropArea.CalculateScreenBounds()
            {
                // The far corner is converted separately from the origin, so the bounds follow any
                // scaling between the group and the screen.
                Point max = new Point(
                    this._group.ActualWidth, this._group.ActualHeight);
                Point minScreen = this._group.PointToScreen(new Point(0, 0));
                Point maxScreen = this._group.PointToScreen(max);
                return new Rect(minScreen, maxScreen);
            }

            /// <summary>
            /// Creates a collection of potential drop targets that are possible in this drop area.
            /// </summary>
            /// <param name="group">The group to create the drop targets for.</param>
            /// <returns>A collection of potential targets.</returns>
            IReadOnlyList<IDropTarget> IDropArea.CreateDropTargets(RsViewGroupControl group)
            {
                return this._targets;
            }

            /// <summary>
            /// Creates the drop targets associated with the specified <paramref name="group"/>
            /// using the provided <paramref name="arguments"/>.
            /// </summary>
            /// <param name="group">The group to create the drop targets for.</param>
            /// <param name="arguments">The additional context surrounding the creation.</param>
            /// <returns>A collection of potential targets.</returns>
            private static IDropTarget[] CreateTargets(
                RsViewGroupControl group, DropAreaCreationArgs arguments)
            {
                // The centre merge and the four directional targets are always present, even when
                // the tabs are hidden.
                List<IDropTarget> targets = new List<IDropTarget>()
                {
                    new GroupMergeDropOperator.Center(group, arguments),
                    new GroupDirectionalDropOperator.Bottom(group, arguments),
                    new GroupDirectionalDropOperator.Left(group, arguments),
                    new GroupDirectionalDropOperator.Right(group, arguments),
                    new GroupDirectionalDropOperator.Top(group, arguments),
                };

                // With tabs hidden there are no visible tab strips to drop onto, so no
                // tab-relative or panel targets are created.
                if (group.VisualState != RsViewGroupControl.VisualStates.HiddenTabs)
                {
                    // Each visible tab item gets a before and an after target; bookmarks and other
                    // non-item children are skipped.
                    for (int i = 0; i < group.Items.Count; i++)
                    {
                        if (group.Items[i] is RsViewGroupItemControl item)
                        {
                            if (item.Visibility != System.Windows.Visibility.Visible)
                            {
                                continue;
                            }

                            targets.Add(new GroupMergeDropOperator.After(item, group, arguments));
                            targets.Add(new GroupMergeDropOperator.Before(item, group, arguments));
                        }
                    }

                    var panel = new GroupMergeDropOperator.Panel(group, arguments);
                    // The panel target is only added when it is more than 10 units wide, which
                    // leaves out a tab panel with no room left to drop onto.
                    if (panel.ScreenBounds.Width > 10)
                    {
                        targets.Add(panel);
                    }
                }

                return targets.ToArray();
            }
        }
    }
}
