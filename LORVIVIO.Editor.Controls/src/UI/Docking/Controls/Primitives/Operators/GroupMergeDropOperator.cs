using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// An abstract class representing an operator that defines the behaviour when a
    /// <see cref="RsViewGroupControl"/> is dragged and dropped on another
    /// <see cref="RsViewGroupControl"/> .
    /// </summary>
    internal abstract class GroupMergeDropOperator : DropTargetViewOperator
    {
        #region Fields
        /// <summary>
        /// A private collection of bookmarks that warrant being removed if the views are
        /// merged together.
        /// </summary>
        private readonly IBookmarkLocation[] _bookmarks;

        /// <summary>
        /// A private reference to the drop target (i.e. the view group that the
        /// operation is dropping onto).
        /// </summary>
        private readonly RsViewGroupControl _target;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupMergeDropOperator"/> class.
        /// </summary>
        /// <param name="target">
        /// The object that represents the view group this operator represents an
        /// operation on.
        /// </param>
        /// <param name="bookmarks">
        /// The collection of bookmarks that warrant being removed if the views are merged
        /// together.
        /// </param>
        protected GroupMergeDropOperator(RsViewGroupControl target, IBookmarkLocation[] bookmarks)
        {
            _target = target;
            _bookmarks = bookmarks;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets where the items from the drag and dropped group should be inserted into
        /// the drop target.
        /// </summary>
        protected abstract int MergeIndex { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Given a valid group that can be dragged to this drop target, determines its
        /// effect area (i.e. the area that is highlighted by the drop preview).
        /// </summary>
        /// <param name="group">
        /// The group that the user is dragging to the drop target.
        /// </param>
        /// <returns>
        /// A object that contains the geometry and the target of this drop preview.
        /// </returns>
        public override DropPreview CalculatePreviewGeometry(RsViewGroupControl group)
        {
            RsViewGroupControl target = _target;
            RsViewGroupItemControl[] views = group.Views.ToArray();
            // The preview is measured at MergeIndex with the dragged views, so the highlighted tab
            // matches where the items would land.
            RsViewGroupControlPanel.PreviewResult result = target.Panel.Preview(MergeIndex, views);

            double width = result.Position.Width;
            double height = result.Position.Height;
            // The preview position is in panel coordinates; it is translated to the target group
            // because the geometry is drawn relative to the group.
            Point origin = target.Panel.TranslatePoint(result.Position.TopLeft, target);

            // The outline starts at the top-left of the previewed tab, runs round the tab, widens
            // to the full width below the tab strip and closes back at the tab, so the preview
            // shows one tab plus the whole content area beneath it.
            LineSegment[] segments = new LineSegment[]
            {
                new LineSegment(new Point(origin.X + width, origin.Y), true),
                new LineSegment(new Point(origin.X + width, origin.Y + height), true),
                new LineSegment(new Point(target.ActualWidth, origin.Y + height), true),
                new LineSegment(new Point(target.ActualWidth, target.ActualHeight), true),
                new LineSegment(new Point(0, target.ActualHeight), true),
                new LineSegment(new Point(0, origin.Y + height), true),
                new LineSegment(new Point(origin.X, origin.Y + height), true)
            };
            PathFigure figure = new PathFigure(origin, segments, true);

            DropPreview preview = new DropPreview();
            preview.Geometry = new PathGeometry(new PathFigure[] { figure });
            preview.Target = _target;
            return preview;
        }

        /// <summary>
        /// Given a valid group that can be dragged to this drop target, determines whether
        /// the <see cref="MergeIndex"/> is valid.
        /// </summary>
        /// <param name="group">
        /// The group that the user is dragging to the drop target.
        /// </param>
        /// <returns>
        /// True if the operator can drop the dragged group given the merge location.
        /// </returns>
        public override bool CanDropGroup(RsViewGroupControl group)
        {
            // Every item in the dragged group must be a container the target accepts as-is; a
            // visible item the target would wrap refuses the drop. Collapsed items are ignored
            // because they are not moved.
            foreach (var item in group.Items)
            {
                if (item is UIElement element &&
                    element.Visibility != Visibility.Collapsed &&
                    !_target.IsItemItsOwnContainer(element))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Given the view group that needs to be moved and a valid location to move it to,
        /// defines the behaviour on that object when we do the drop.
        /// </summary>
        /// <param name="group">
        /// The group that the user is dragging to the drop target.
        /// </param>
        protected override RsViewGroupControl DoDropOverride(RsViewGroupControl group)
        {
            HashSet<RsDockingView> children = new HashSet<RsDockingView>();

            // Save the state of the selection
            object selectedItem = group.SelectedItem;
            int mergeIndex = MergeIndex;
            // Bookmarks are left behind only when the source group is floating, so a docked source
            // keeps no placeholders.
            bool isFloating = !DockingProperties.GetIsDocked(group);

            // Remove all the visible items from the source and put them into the
            // destination.
            for (int i = group.Items.Count - 1; i >= 0; i--)
            {
                FrameworkElement element = (FrameworkElement)group.Items[i];
                // Only visible items move; collapsed items and anything not visible stay in the
                // source.
                if (element.Visibility == Visibility.Visible)
                {
                    RsViewGroupItemControl item = element as RsViewGroupItemControl;
                    RsDockingView view = item?.View;
                    if (view != null)
                    {
                        if (isFloating)
                        {
                            RsViewGroupItemBookmark bookmark = Manager.Factory.CreateBookmarkControl();
                            bookmark.Priority = GetNextBookmarkPriority(Manager, view);
                            bookmark.View = view;
                            // The bookmark is appended, and the loop has already passed that
                            // index, so the new bookmark is never visited by the loop.
                            group.Items.Add(bookmark);
                        }

                        children.Add(view);
                    }

                    group.Items.RemoveAt(i);
                    _target.Items.Insert(mergeIndex, element);
                }
            }

            // Bookmarks collected when this operator was built are removed when they point at a
            // moved view, so no view keeps a stale placeholder in another group.
            CleanUpBookmarks(children);
            // The selection saved before the move is restored on the target, which now holds the
            // selected element.
            _target.SelectedItem = selectedItem;
            _target.Panel.EnsureSelectionIsVisible();
            return _target;
        }

        /// <summary>
        /// Removes the bookmarks that point to any of the specified views.
        /// </summary>
        /// <param name="views">
        /// The collection of views to clean up.
        /// </param>
        private void CleanUpBookmarks(HashSet<RsDockingView> views)
        {
            // Each bookmark is tested against the whole set, so looking up a view costs the same
            // however many views moved.
            foreach (IBookmarkLocation bookmark in _bookmarks)
            {
                if (views.Contains(bookmark.Bookmark.View))
                {
                    bookmark.Group.Items.Remove(bookmark.Bookmark);
                }
            }
        }
        #endregion Methods

        #region Classes
        /// <summary>
        /// Represents a drop target that will add the dropped view into the target group
        /// after the specified item.
        /// </summary>
        public class After : GroupMergeDropOperator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="After"/> class.
            /// </summary>
            /// <param name="item">
            /// The target item that is being dropped on.
            /// </param>
            /// <param name="target">
            /// The object that represents the view group this operator represents an
            /// operation on.
            /// </param>
            /// <param name="arguments">
            /// The drop area creation arguments used to determine drop screen bounds.
            /// </param>
            public After(
                RsViewGroupItemControl item,
                RsViewGroupControl target,
                DropAreaCreationArgs arguments)
                : base(target, arguments.Bookmarks)
            {
                this.DroppedGroup = arguments.Dropped;
                this.Manager = arguments.Manager;
                // Inserting after the item means one past its index; for an item at index 2 the
                // merge goes in at 3.
                this.MergeIndex = target.IndexFromContainer(item) + 1;

                // We make the active area 70% of the width of the tab
                double width = item.ActualWidth * 0.7;
                Point topLeft = item.PointToScreen(new Point(width, 0));
                Point bottomRight = item.PointToScreen(new Point(item.ActualWidth, item.ActualHeight));
                this.ScreenBounds = new Rect(topLeft, bottomRight);
            }

            /// <summary>
            /// Gets the screen bounds of this drop target.
            /// </summary>
            public override Rect ScreenBounds { get; }

            /// <summary>
            /// Gets the drop type this drop target represents.
            /// </summary>
            public override DropTargetType Type
            {
                get { return DropTargetType.TabAfter; }
            }

            /// <summary>
            /// Gets the group that is being dragged and dropped.
            /// </summary>
            protected override RsViewGroupControl DroppedGroup { get; }

            /// <summary>
            /// Gets the object that represents the docking manager this designer is for.
            /// </summary>
            protected override RsDockingManager Manager { get; }

            /// <summary>
            /// Gets a value indicating where the items from the drag and dropped group
            /// should be inserted into the drop target.
            /// </summary>
            protected override int MergeIndex { get; }
        }

        /// <summary>
        /// Represents a drop point that replaces the active view in a group when dropped.
        /// </summary>
        public class Center : GroupMergeDropOperator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Center"/> class.
            /// </summary>
            /// <param name="target">
            /// The object that represents the view group this operator represents an
            /// operation on.
            /// </param>
            /// <param name="arguments">
            /// The drop area creation arguments used to determine drop screen bounds.
            /// </param>
            public Center(RsViewGroupControl target, DropAreaCreationArgs arguments)
                : base(target, arguments.Bookmarks)
            {
                this.DroppedGroup = arguments.Dropped;
                this.Manager = arguments.Manager;

                // The whole group is the hit area, and the items are inserted at index 0.
                Point topLeft = target.PointToScreen(new Point(0, 0));
                Point bottomRight = target.PointToScreen(new Point(target.ActualWidth, target.ActualHeight));
                this.ScreenBounds = new Rect(topLeft, bottomRight);
            }

            /// <summary>
            /// Gets the screen bounds of this drop target.
            /// </summary>
            public override Rect ScreenBounds { get; }

            /// <summary>
            /// Gets the drop type this drop target represents.
            /// </summary>
            public override DropTargetType Type
            {
                get { return DropTargetType.Center; }
            }

            /// <summary>
            /// Gets the group that is being dragged and dropped.
            /// </summary>
            protected override RsViewGroupControl DroppedGroup { get; }

            /// <summary>
            /// Gets the object that represents the docking manager this designer is for.
            /// </summary>
            protected override RsDockingManager Manager { get; }

            /// <summary>
            /// Gets a value indicating where the items from the drag and dropped group
            /// should be inserted into the drop target.
            /// </summary>
            protected override int MergeIndex
            {
                get { return 0; }
            }
        }

        /// <summary>
        /// Represents a drop target that will add the dropped view into the target group
        /// before the specified item.
        /// </summary>
        public class Before : GroupMergeDropOperator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Before"/> class.
            /// </summary>
            /// <param name="item">
            /// The target item that is being dropped on.
            /// </param>
            /// <param name="target">
            /// The object that represents the view group this operator represents an
            /// operation on.
            /// </param>
            /// <param name="arguments">
            /// The drop area creation arguments used to determine drop screen bounds.
            /// </param>
            public Before(
                RsViewGroupItemControl item,
                RsViewGroupControl target,
                DropAreaCreationArgs arguments)
                : base(target, arguments.Bookmarks)
            {
                this.DroppedGroup = arguments.Dropped;
                this.Manager = arguments.Manager;
                this.MergeIndex = target.IndexFromContainer(item);

                // We make the active area 70% of the width of the tab
                double width = item.ActualWidth * 0.7;
                // The hit area is the left 70% of the tab; for a tab 100 wide it spans 0 to 70.
                Point topLeft = item.PointToScreen(new Point(0, 0));
                Point bottomRight = item.PointToScreen(new Point(width, item.ActualHeight));
                this.ScreenBounds = new Rect(topLeft, bottomRight);
            }

            /// <summary>
            /// Gets the screen bounds of this drop target.
            /// </summary>
            public override Rect ScreenBounds { get; }

            /// <summary>
            /// Gets the drop type this drop target represents.
            /// </summary>
            public override DropTargetType Type
            {
                get { return DropTargetType.TabBefore; }
            }

            /// <summary>
            /// Gets the group that is being dragged and dropped.
            /// </summary>
            protected override RsViewGroupControl DroppedGroup { get; }

            /// <summary>
            /// Gets the object that represents the docking manager this designer is for.
            /// </summary>
            protected override RsDockingManager Manager { get; }

            /// <summary>
            /// Gets a value indicating where the items from the drag and dropped group
            /// should be inserted into the drop target.
            /// </summary>
            protected override int MergeIndex { get; }
        }

        /// <summary>
        /// Represents a drop target for dropping view groups into the panel, rather than
        /// just the tab control and replacing the normal Active view.
        /// </summary>
        public class Panel : GroupMergeDropOperator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Panel"/> class.
            /// </summary>
            /// <param name="target">
            /// The object that represents the view group this operator represents an
            /// operation on.
            /// </param>
            /// <param name="arguments">
            /// The drop area creation arguments used to determine drop screen bounds.
            /// </param>
            public Panel(RsViewGroupControl target, DropAreaCreationArgs arguments)
                : base(target, arguments.Bookmarks)
            {
                this.DroppedGroup = arguments.Dropped;
                this.Manager = arguments.Manager;
                // Inserting at the panel count appends the dropped items after the existing ones.
                this.MergeIndex = target.Panel.Count;
                // Only the unused part of the panel is the hit area, so this target does not
                // overlap the tab targets.
                this.ScreenBounds = target.Panel.GetUnusedScreenBounds();
            }

            /// <summary>
            /// Gets the screen bounds of this drop target.
            /// </summary>
            public override Rect ScreenBounds { get; }

            /// <summary>
            /// Gets the drop type this drop target represents.
            /// </summary>
            public override DropTargetType Type
            {
                get { return DropTargetType.Panel; }
            }

            /// <summary>
            /// Gets the group that is being dragged and dropped.
            /// </summary>
            protected override RsViewGroupControl DroppedGroup { get; }

            /// <summary>
            /// Gets the object that represents the docking manager this designer is for.
            /// </summary>
            protected override RsDockingManager Manager { get; }

            /// <summary>
            /// Gets a value indicating where the items from the drag and dropped group
            /// should be inserted into the drop target.
            /// </summary>
            protected override int MergeIndex { get; }
        }
        #endregion // Classes
    }
}
