using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an drop operator that performs the action of merging the dropped group with the
    /// provided group.
    /// </summary>
    internal abstract class GroupDirectionalDropOperator : DropTargetViewOperator
    {
        /// <summary>
        /// The collection of bookmarks that have been found within the creation context.
        /// </summary>
        private readonly IBookmarkLocation[] _bookmarks;

        /// <summary>
        /// The target group that this operator instance relates to.
        /// </summary>
        private readonly RsViewGroupControl _target;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupDirectionalDropOperator"/> class.
        /// </summary>
        /// <param name="target">The view that this drop target represents.</param>
        /// <param name="bookmarks">The collection of bookmarks that have been found.</param>
        protected GroupDirectionalDropOperator(
            RsViewGroupControl target, IBookmarkLocation[] bookmarks)
        {
            this._target = target;
            this._bookmarks = bookmarks;

            // The bounds are captured once at construction, so they become stale if the layout
            // moves before the target is used.
            Point min = target.PointToScreen(new Point(0, 0));
            Point max = target.PointToScreen(new Point(target.ActualWidth, target.ActualHeight));
            this.ScreenBounds = new Rect(min, max);
        }

        /// <summary>
        /// Gets the screen bounds of the geometric area that the group occupies.
        /// </summary>
        public override Rect ScreenBounds { get; }

        /// <summary>
        /// Gets the orientation that is associated with this drop operator instance.
        /// </summary>
        protected abstract Orientation Orientation { get; }

        /// <summary>
        /// Gets the floating point delta that should be used to increase the position within the
        /// preview geometry.
        /// </summary>
        protected abstract int PositionDelta { get; }

        /// <summary>
        /// Calculates the preview rectangle that best represents the geometric preview for the
        /// specified target and this instance.
        /// </summary>
        /// <param name="group">
        /// The view group that describes where the drop target is sitting.
        /// </param>
        /// <returns>The preview rectangle.</returns>
        public override DropPreview CalculatePreviewGeometry(RsViewGroupControl group)
        {
            RsDockGroupControl parent = this._target.Parent as RsDockGroupControl;
            // When the dropped group would take half of the target itself, the preview is drawn
            // inside the target rather than across the parent's stack.
            if (this.OccupiesHalfArea(parent))
            {
                UVRect area = new UVRect(this.Orientation, this._target);
                // The preview takes the target's depth, so it spans the target fully across the
                // split axis.
                UVRect previewArea = new UVRect(this.Orientation, group)
                {
                    Depth = area.Depth
                };

                // The preview length is capped at half the target; for example a 300-high target
                // shows at most 150 for a Bottom drop.
                if (previewArea.Length > area.Length * 0.5)
                {
                    previewArea.Length = area.Length * 0.5;
                }

                // For Right or Bottom the preview sits at the far end: a target 400 long with a
                // preview 150 long starts the preview at 250.
                if (this.PositionDelta > 0)
                {
                    previewArea.U = area.Length - previewArea.Length;
                }

                return new DropPreview()
                {
                    Geometry = new RectangleGeometry(previewArea.ToRect()),
                    Target = this._target
                };
            }
            else
            {
                UVRect parentArea = new UVRect(this.Orientation, parent);
                UVRect previewArea = new UVRect(this.Orientation, group);

                if (previewArea.Length > parentArea.Length * 0.5)
                {
                    previewArea.Length = parentArea.Length * 0.5;
                }

                // For Right or Bottom the insertion goes one slot after the target within the
                // parent's stack.
                int index = parent.Items.IndexOf(this._target);
                if (this.PositionDelta > 0)
                {
                    index = index + 1;
                }

                // The stack panel computes the slot itself, honouring the dropped group's minimum
                // length so the preview matches what the real insert would produce.
                double minimumLength = RsSplitterStackPanel.GetMinimumLength(group);
                Rect preview = parent.StackPanel.Preview(index, previewArea.Length, minimumLength);
                return new DropPreview()
                {
                    Geometry = new RectangleGeometry(preview),
                    Target = parent
                };
            }
        }

        /// <summary>
        /// Performs the drop action onto the specified <paramref name="group"/>.
        /// </summary>
        /// <param name="group">The group to add the dropped group to.</param>
        /// <returns>
        /// The <see cref="RsViewGroupControl"/> instance that should be activated.
        /// </returns>
        protected override RsViewGroupControl DoDropOverride(RsViewGroupControl group)
        {
            // The selection is saved before the items are moved out, so it can be restored on the
            // new group at the end.
            object activeView = group.SelectedItem;
            UVRect targetArea = new UVRect(this.Orientation, group);
            // A dropped group less than half the target's length keeps its own size; otherwise it
            // fills equally. For example 120 against 400 keeps 120, while 250 against 400 fills.
            double droppedLength = this.Orientation == Orientation.Vertical
                ? group.ActualHeight : group.ActualWidth;
            double targetLength = this.Orientation == Orientation.Vertical
                ? this._target.ActualHeight : this._target.ActualWidth;
            // The items are taken out of the dropped group before the tree is restructured, so the
            // new group can be filled with them.
            List<FrameworkElement> items = this.HandleBookmarksAndCollectItems(group);

            RsDockGroupControl parent = this._target.Parent as RsDockGroupControl;
            // A target with no dock group parent is wrapped in a new one so there is a stack to
            // split.
            if (parent == null)
            {
                parent = this.Manager.Factory.CreateDockGroupControl();
                VisualTree.Swap(this._target, parent);
                parent.Items.Add(this._target);
            }

            RsViewGroupControl result;
            // With a single child the parent can simply be given the drop's orientation and split
            // in two.
            if (parent.Items.Count == 1)
            {
                parent.Orientation = this.Orientation;
                SplitterStackPanelLength parentLength =
                    SplitterStackPanelLength.UnitFill;
                if (droppedLength < targetLength * 0.5)
                {
                    parentLength = new SplitterStackPanelLength(droppedLength);
                }

                // The target fills the remaining space, while the new group takes the fixed or
                // fill length worked out above.
                RsSplitterStackPanel.SetLength(
                    this._target, SplitterStackPanelLength.UnitFill);

                result = group.CreateInstance(this.Manager.Factory);
                RsSplitterStackPanel.SetLength(result, parentLength);

                // Left or Top inserts in front of the target, Right or Bottom behind it.
                parent.Items.Insert(this.PositionDelta < 0 ? 0 : 1, result);

                foreach (var item in items)
                {
                    result.Items.Add(item);
                }
            }
            else if (parent.Orientation != this.Orientation)
            {
                // When the orientations differ, the target is replaced in place by a nested dock
                // group that has the drop's orientation.
                int parentIndex = parent.Items.IndexOf(this._target);
                parent.Items.RemoveAt(parentIndex);

                RsDockGroupControl newParent = this.Manager.Factory.CreateDockGroupControl();
                newParent.Orientation = this.Orientation;
                // The nested group inherits the target's old length, so the surrounding layout
                // keeps its proportions.
                RsSplitterStackPanel.SetLength(
                    newParent, RsSplitterStackPanel.GetLength(this._target));
                newParent.Items.Add(this._target);
                RsSplitterStackPanel.SetLength(
                    this._target, SplitterStackPanelLength.UnitFill);

                parent.Items.Insert(parentIndex, newParent);
                parent = newParent;

                SplitterStackPanelLength parentLength =
                    SplitterStackPanelLength.UnitFill;
                if (droppedLength < targetLength * 0.5)
                {
                    parentLength = new SplitterStackPanelLength(droppedLength);
                }

                parent.Orientation = this.Orientation;
                result = group.CreateInstance(this.Manager.Factory);
                RsSplitterStackPanel.SetLength(result, parentLength);
                parent.Items.Insert(this.PositionDelta < 0 ? 0 : 1, result);

                foreach (var item in items)
                {
                    result.Items.Add(item);
                }
            }
            else
            {
                // When the orientations match, the new group becomes a sibling whose length is
                // capped at half the parent's, the same cap the preview uses.
                UVRect parentArea = new UVRect(this.Orientation, parent);
                if (targetArea.Length > parentArea.Length * 0.5)
                {
                    targetArea.Length = parentArea.Length * 0.5;
                }

                int targetIndex = parent.Items.IndexOf(this._target);
                if (this.PositionDelta > 0)
                {
                    targetIndex++;
                }

                result = group.CreateInstance(this.Manager.Factory);
                // The size in pixels is turned into the parent's own length units, so the new
                // sibling ends up at about that size.
                var length = parent.GetLengthForActualSize(targetArea.Length);
                RsSplitterStackPanel.SetLength(result, length);
                foreach (var item in items)
                {
                    result.Items.Add(item);
                }

                parent.Items.Insert(targetIndex, result);
                // Layout is forced here so the new sibling has actual sizes before it is
                // activated.
                parent.UpdateLayout();
            }

            result.SelectedItem = activeView;
            return result;
        }

        /// <summary>
        /// Cleans up the bookmarks contained within the specified list of views.
        /// </summary>
        /// <param name="views">The views that are in the process of being dropped.</param>
        private void CleanUpBookmarks(HashSet<RsDockingView> views)
        {
            foreach (var bookmark in this._bookmarks)
            {
                if (!views.Contains(bookmark.Bookmark.View))
                {
                    continue;
                }

                bookmark.Group.Items.Remove(bookmark.Bookmark);
            }
        }

        /// <summary>
        /// Handles the bookmark within the specified <paramref name="group"/> and also collects
        /// the items that need to be dropped into a new view group.
        /// </summary>
        /// <param name="group">THe target group instnace.</param>
        /// <returns>The collection of items to drop.</returns>
        private List<FrameworkElement> HandleBookmarksAndCollectItems(RsViewGroupControl group)
        {
            // Items dragged out of an undocked group leave bookmarks behind in that group, so
            // their earlier place is remembered.
            bool isUndocked = !DockingProperties.GetIsDocked(group);
            var views = new HashSet<RsDockingView>();
            List<FrameworkElement> items = new List<FrameworkElement>();
            // The walk runs backwards so RemoveAt keeps the remaining indices valid; inserting at
            // the front keeps the original tab order.
            for (int i = group.Items.Count - 1; i >= 0; i--)
            {
                var child = (FrameworkElement)group.Items[i];
                // Hidden children are left in the old group and are not moved.
                if (child.Visibility != Visibility.Visible)
                {
                    continue;
                }

                var view = (child as RsViewGroupItemControl)?.View;
                if (view != null)
                {
                    if (isUndocked)
                    {
                        RsViewGroupItemBookmark bookmark = this.Manager.Factory.CreateBookmarkControl();
                        bookmark.Priority = GetNextBookmarkPriority(this.Manager, view);
                        bookmark.View = view;
                        // The bookmark is appended past the current index, so this backward walk
                        // never visits it.
                        group.Items.Add(bookmark);
                    }

                    views.Add(view);
                }

                group.Items.RemoveAt(i);
                items.Insert(0, child);
            }

            // Old bookmarks for the moved views are removed, so a view never keeps a stale
            // bookmark after it moves.
            this.CleanUpBookmarks(views);
            return items;
        }

        /// <summary>
        /// Determines whether the specified <paramref name="parent"/> occupies half the space
        /// in this drop area.
        /// </summary>
        /// <param name="parent">The parent to test.</param>
        /// <returns>true if it occupies half the space; otherwise false.</returns>
        private bool OccupiesHalfArea(RsDockGroupControl parent)
        {
            // Half-area mode applies when there is no parent, the parent is split the other way,
            // or the target is the parent's only visible item.
            return parent == null
                || parent.Orientation != this.Orientation
                || parent.VisibleItemCount == 1;
        }

        /// <summary>
        /// Represents a rectangle that is defined using coordinates that are dependent on the
        /// specified orientation. The first axis is labelled U and represents the axis that
        /// orientation step's along. The second is labelled V and represents the axis that then
        /// defines the size of the other two coordinates.
        /// </summary>
        private struct UVRect
        {
            /// <summary>
            /// The axis that the <see cref="U"/> coordinate resides in.
            /// </summary>
            private readonly Orientation _orientation;

            /// <summary>
            /// Initializes a new instance of the <see cref="UVRect"/> struct.
            /// </summary>
            /// <param name="orientation">
            /// The dominate orientation of the U and V coordinates.
            /// </param>
            /// <param name="group">The view group to take the dimensions from.</param>
            public UVRect(Orientation orientation, RsViewGroupControl group)
            {
                // U and V start at zero, so the rectangle sits at the origin of whichever element
                // supplied its size.
                this.U = 0.0;
                this.V = 0.0;
                this._orientation = orientation;
                if (orientation == Orientation.Vertical)
                {
                    this.Depth = group.ActualWidth;
                    this.Length = group.ActualHeight;
                }
                else
                {
                    this.Depth = group.ActualHeight;
                    this.Length = group.ActualWidth;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="UVRect"/> struct.
            /// </summary>
            /// <param name="orientation">
            /// The dominate orientation of the U and V coordinates.
            /// </param>
            /// <param name="group">The view group to take the dimensions from.</param>
            public UVRect(Orientation orientation, RsDockGroupControl group)
            {
                this.U = 0.0;
                this.V = 0.0;
                this._orientation = orientation;
                if (orientation == Orientation.Vertical)
                {
                    this.Depth = group.ActualWidth;
                    this.Length = group.ActualHeight;
                }
                else
                {
                    this.Depth = group.ActualHeight;
                    this.Length = group.ActualWidth;
                }
            }

            /// <summary>
            /// Gets or sets the depth of the rectangle.
            /// </summary>
            public double Depth { get; set; }

            /// <summary>
            /// Gets or sets the length of the rectangle.
            /// </summary>
            public double Length { get; set; }

            /// <summary>
            /// Gets or sets the U coordinate.
            /// </summary>
            public double U { get; set; }

            /// <summary>
            /// Gets or sets the V coordinate.
            /// </summary>
            public double V { get; set; }

            /// <summary>
            /// Converts the UV coordinates of this rectangle into a actual rectangle.
            /// </summary>
            /// <returns>The generated rectangle.</returns>
            public Rect ToRect()
            {
                if (this._orientation == Orientation.Horizontal)
                {
                    return this.CreateHorizontalRect();
                }
                else
                {
                    return this.CreateVerticalRect();
                }
            }

            /// <summary>
            /// Creates a <see cref="Rect"/> instance by treating the U and V coordinates as the
            /// horizontal and vertical axis.
            /// </summary>
            /// <returns>The generated rectangle.</returns>
            private Rect CreateHorizontalRect()
            {
                // In horizontal mode U and Length follow the x axis; in vertical mode they follow
                // the y axis.
                return new Rect(this.U, this.V, this.Length, this.Depth);
            }

            /// <summary>
            /// Creates a <see cref="Rect"/> instance by treating the U and V coordinates as the
            /// vertical and horizontal axis.
            /// </summary>
            /// <returns>The generated rectangle.</returns>
            private Rect CreateVerticalRect()
            {
                return new Rect(this.V, this.U, this.Depth, this.Length);
            }
        }

        /// <summary>
        /// Represents a drop target that performs the action of merging the dropped group below
        /// the target group.
        /// </summary>
        public class Bottom : GroupDirectionalDropOperator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Bottom"/> class.
            /// </summary>
            /// <param name="target">The view that this drop target represents.</param>
            /// <param name="arguments">
            /// Additional context surrounding the creation of this drop target.
            /// </param>
            public Bottom(RsViewGroupControl target, DropAreaCreationArgs arguments)
                : base(target, arguments.Bookmarks)
            {
                this.DroppedGroup = arguments.Dropped;
                this.Manager = arguments.Manager;
            }

            /// <summary>
            /// Gets a value indicating the type of drop target this instance represents.
            /// </summary>
            public override DropTargetType Type
            {
                get { return DropTargetType.Bottom; }
            }

            /// <summary>
            /// Gets the group that has been dropped.
            /// </summary>
            protected override RsViewGroupControl DroppedGroup { get; }

            /// <summary>
            /// Gets the manager that the dropped group has been added to.
            /// </summary>
            protected override RsDockingManager Manager { get; }

            /// <summary>
            /// Gets the orientation that is associated with this drop operator instance.
            /// </summary>
            protected override Orientation Orientation
            {
                get { return Orientation.Vertical; }
            }

            /// <summary>
            /// Gets the floating point delta that should be used to increase the position within
            /// the preview geometry.
            /// </summary>
            protected override int PositionDelta
            {
                // A positive delta puts the drop after the target, and a negative one puts it
                // before.
                get { return 1; }
            }
        }

        /// <summary>
        /// Represents a drop target that performs the action of merging the dropped group to the
        /// left of the target group.
        /// </summary>
        public class Left : GroupDirectionalDropOperator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Left"/> class.
            /// </summary>
            /// <param name="target">The view that this drop target represents.</param>
            /// <param name="arguments">
            /// Additional context surrounding the creation of this drop target.
            /// </param>
            public Left(RsViewGroupControl target, DropAreaCreationArgs arguments)
                : base(target, arguments.Bookmarks)
            {
                this.DroppedGroup = arguments.Dropped;
                this.Manager = arguments.Manager;
            }

            /// <summary>
            /// Gets a value indicating the type of drop target this instance represents.
            /// </summary>
            public override DropTargetType Type
            {
                get { return DropTargetType.Left; }
            }

            /// <summary>
            /// Gets the group that has been dropped.
            /// </summary>
            protected override RsViewGroupControl DroppedGroup { get; }

            /// <summary>
            /// Gets the manager that the dropped group has been added to.
            /// </summary>
            protected override RsDockingManager Manager { get; }

            /// <summary>
            /// Gets the orientation that is associated with this drop operator instance.
            /// </summary>
            protected override Orientation Orientation
            {
                get { return Orientation.Horizontal; }
            }

            /// <summary>
            /// Gets the floating point delta that should be used to increase the position within
            /// the preview geometry.
            /// </summary>
            protected override int PositionDelta
            {
                get { return -1; }
            }
        }

        /// <summary>
        /// Represents a drop target that performs the action of merging the dropped group to the
        /// right of the target group.
        /// </summary>
        public class Right : GroupDirectionalDropOperator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Right"/> class.
            /// </summary>
            /// <param name="target">The view that this drop target represents.</param>
            /// <param name="arguments">
            /// Additional context surrounding the creation of this drop target.
            /// </param>
            public Right(RsViewGroupControl target, DropAreaCreationArgs arguments)
                : base(target, arguments.Bookmarks)
            {
                this.DroppedGroup = arguments.Dropped;
                this.Manager = arguments.Manager;
            }

            /// <summary>
            /// Gets a value indicating the type of drop target this instance represents.
            /// </summary>
            public override DropTargetType Type
            {
                get { return DropTargetType.Right; }
            }

            /// <summary>
            /// Gets the group that has been dropped.
            /// </summary>
            protected override RsViewGroupControl DroppedGroup { get; }

            /// <summary>
            /// Gets the manager that the dropped group has been added to.
            /// </summary>
            protected override RsDockingManager Manager { get; }

            /// <summary>
            /// Gets the orientation that is associated with this drop operator instance.
            /// </summary>
            protected override Orientation Orientation
            {
                get { return Orientation.Horizontal; }
            }

            /// <summary>
            /// Gets the floating point delta that should be used to increase the position within
            /// the preview geometry.
            /// </summary>
            protected override int PositionDelta
            {
                get { return 1; }
            }
        }

        /// <summary>
        /// Represents a drop target that performs the action of merging the dropped group above
        /// the target group.
        /// </summary>
        public class Top : GroupDirectionalDropOperator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Top"/> class.
            /// </summary>
            /// <param name="target">The view that this drop target represents.</param>
            /// <param name="arguments">
            /// Additional context surrounding the creation of this drop target.
            /// </param>
            public Top(RsViewGroupControl target, DropAreaCreationArgs arguments)
                : base(target, arguments.Bookmarks)
            {
                this.DroppedGroup = arguments.Dropped;
                this.Manager = arguments.Manager;
            }

            /// <summary>
            /// Gets a value indicating the type of drop target this instance represents.
            /// </summary>
            public override DropTargetType Type
            {
                get { return DropTargetType.Top; }
            }

            /// <summary>
            /// Gets the group that has been dropped.
            /// </summary>
            protected override RsViewGroupControl DroppedGroup { get; }

            /// <summary>
            /// Gets the manager that the dropped group has been added to.
            /// </summary>
            protected override RsDockingManager Manager { get; }

            /// <summary>
            /// Gets the orientation that is associated with this drop operator instance.
            /// </summary>
            protected override Orientation Orientation
            {
                get { return Orientation.Vertical; }
            }

            /// <summary>
            /// Gets the floating point delta that should be used to increase the position within
            /// the preview geometry.
            /// </summary>
            protected override int PositionDelta
            {
                get { return -1; }
            }
        }
    }
}
