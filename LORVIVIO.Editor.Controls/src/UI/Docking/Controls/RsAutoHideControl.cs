using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a dock area that handles auto hide.
    /// </summary>
    public class RsAutoHideControl : FrameworkElement, IKnownDockingControl
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Background"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty;

        /// <summary>
        /// Identifies the <see cref="Padding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty;

        /// <summary>
        /// The private reference to the <see cref="Background"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsAutoHideControl, Brush> _background;

        /// <summary>
        /// The private reference to the <see cref="Padding"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsAutoHideControl, Thickness> _padding;

        #endregion Dependency Properties

        #region Fields

        /// <summary>
        /// The border control that arranges the children.
        /// </summary>
        private readonly Border _border;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="RsAutoHideControl"/> class.
        /// </summary>
        static RsAutoHideControl()
        {
            // Background affects render only, because a brush change never alters the size the
            // border needs.
            DependencyPropertyInitialiseExtensions.Initialise<RsAutoHideControl, Brush>(
                ref _background,
                nameof(Background),
                OnBackgroundChanged,
                PropertyOptions.AffectsRender);
            // The public identifier is taken from the typed wrapper so that both always refer to
            // the same registered property.
            BackgroundProperty = _background.Property;

            // Padding affects measure as well as render, because it changes the space left for the
            // child inside the border.
            DependencyPropertyInitialiseExtensions.Initialise<RsAutoHideControl, Thickness>(
                ref _padding,
                nameof(Padding),
                OnPaddingChanged,
                PropertyOptions.AffectsMeasure | PropertyOptions.AffectsRender);
            PaddingProperty = _padding.Property;

            // Without this override the control would keep the FrameworkElement default style key
            // and never pick up its own style.
            DefaultStyleKeyProperty.OverrideDefaultValue<RsAutoHideControl>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsAutoHideControl"/> class.
        /// </summary>
        internal RsAutoHideControl()
        {
            // The control marks itself as docked, so groups dropped into it count as docked rather
            // than floating.
            DockingProperties.SetIsDocked(this, true);
            DockingProperties.SetAllowsBookmarks(this, true);

            // The border fills the whole control, so its background and padding cover the full
            // arranged area.
            _border = new Border()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // The border is registered as both a logical and a visual child; without the visual
            // registration it would not be measured, arranged or rendered.
            AddLogicalChild(_border);
            AddVisualChild(_border);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets the brush used to draw the background of the control.
        /// </summary>
        public Brush Background
        {
            get { return _background.GetValue(this); }
            set { _background.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the visual object that is rendered to the screen.
        /// </summary>
        public UIElement Child
        {
            get { return _border.Child; }
            set
            {
                // Reassigning the same child is skipped, so the border does not detach and
                // reattach it or re-run layout.
                if (_border.Child != value)
                {
                    _border.Child = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the padding that is to be applied around <see cref="Child"/>.
        /// </summary>
        public Thickness Padding
        {
            get { return _padding.GetValue(this); }
            set { _padding.SetValue(this, value); }
        }

        /// <summary>
        /// Gets an enumerator over this elements logical child elements.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            // The border is the only logical child; the docked content is reached through the
            // border.
            get { return new FixedSingleLogicalChildEnumerator(_border); }
        }

        /// <summary>
        /// Gets the number of visual children associated with this element.
        /// </summary>
        protected override int VisualChildrenCount
        {
            // This must stay in step with GetVisualChild, which accepts only index 0.
            get { return 1; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Every drop area offers the same four directional targets: bottom, left, right and top.
        /// </summary>
        internal IDropArea CreateDropArea(DropAreaCreationArgs args)
        {
            return new DropArea(this, args);
        }

        /// <summary>
        /// Provides the behavior for the Arrange pass of layout.
        /// </summary>
        /// <param name="arrangeSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual Size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // The border always gets the full arranged size at the origin, whatever size it asked
            // for during measure.
            _border.Arrange(new Rect(new Point(0, 0), arrangeSize));
            // The size reported is what the border actually took, not the incoming size.
            return new Size(_border.ActualWidth, _border.ActualHeight);
        }

        /// <summary>
        /// Overrides <see cref="Visual.GetVisualChild"/>, and returns a child at the specified index from a collection
        /// of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>The requested child element. This should not return null; if the provided index is out of range, an exception is thrown.</returns>
        protected sealed override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return _border;
            }

            // Any index other than 0 is rejected, because the border is the only visual child.
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines
        /// a size for the derived classes.
        /// </summary>
        /// <param name="constraint">An upper limit Size that should not be exceeded.</param>
        /// <returns>The size that derived class has determined that it needs in layout, based on its calculations of child object allotted sizes.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Measure passes the constraint through unchanged; padding is applied inside the
            // border, not here.
            _border.Measure(constraint);
            return _border.DesiredSize;
        }

        /// <summary>
        /// Called when the value of the <see cref="Background"/> dependency property changes.
        /// </summary>
        /// <param name="source">The source of the property changed event.</param>
        /// <param name="oldValue">The old value of the dependency property.</param>
        /// <param name="newValue">The new value of the dependency property.</param>
        private static void OnBackgroundChanged(DependencyObject source, Brush oldValue, Brush newValue)
        {
            RsAutoHideControl control = (RsAutoHideControl)source;
            control.OnBackgroundChanged(newValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="Padding"/> dependency property changes.
        /// </summary>
        /// <param name="source">The source of the property changed event.</param>
        /// <param name="oldValue">The old value of the dependency property.</param>
        /// <param name="newValue">The new value of the dependency property.</param>
        private static void OnPaddingChanged(DependencyObject source, Thickness oldValue, Thickness newValue)
        {
            RsAutoHideControl control = (RsAutoHideControl)source;
            control.OnPaddingChanged(newValue);
        }

        /// <summary>
        /// Returns the known style key id for this control.
        /// </summary>
        /// <returns>The <see cref="DockingResourceKeyId.AutoHideControlStyle"/> value.</returns>
        DockingResourceKeyId IKnownDockingControl.GetKnownStyleKeyId()
        {
            return DockingResourceKeyId.AutoHideControlStyle;
        }

        /// <summary>
        /// Returns a <see cref="BaseValueSource"/> enum that indicates whether and how the current style for this
        /// control was set on it.
        /// </summary>
        /// <returns>The information on how the style for this control was changed.</returns>
        BaseValueSource IKnownDockingControl.GetStyleSource()
        {
            // Callers use the value source to tell whether a style was set locally or came from a
            // default or theme.
            return this.GetValueSource(FrameworkElement.StyleProperty);
        }

        /// <summary>
        /// Called when the <see cref="Background"/> property changes.
        /// </summary>
        /// <param name="newValue">The new value that has been applied to the property.</param>
        private void OnBackgroundChanged(Brush newValue)
        {
            _border.Background = newValue;
        }

        /// <summary>
        /// Called when the <see cref="Padding"/> property changes.
        /// </summary>
        /// <param name="newValue">The new value that has been applied to the property.</param>
        private void OnPaddingChanged(Thickness newValue)
        {
            _border.Padding = newValue;
        }

        /// <summary>
        /// Sets the default style key for this control.
        /// </summary>
        /// <param name="key">The key to the style resource to be used.</param>
        void IKnownDockingControl.SetDefaultStyleKey(ResourceKey key)
        {
            // This lets the key be chosen at run time in place of the static type key.
            SetValue(FrameworkElement.DefaultStyleKeyProperty, key);
        }

        /// <summary>
        /// Applies a "pass through" style resource reference for the style assigned to this element.
        /// </summary>
        /// <param name="resourceKey">The key to the style resource to be used.</param>
        void IKnownDockingControl.SetStyleResourceReference(ResourceKey resourceKey)
        {
            // A resource reference follows later changes to the resource, which a one-time lookup
            // would not.
            SetResourceReference(FrameworkElement.StyleProperty, resourceKey);
        }
        #endregion Methods

        #region Classes

        /// <summary>
        /// This is the common base for the four edge drop operators. The derived classes differ
        /// only in their Dock value and target type.
        /// </summary>
        private abstract class DirectionalDropOperator : Primitives.Operators.DropTargetViewOperator
        {
            #region Fields

            /// <summary>
            /// The bookmark locations associated with the dropped views.
            /// </summary>
            private readonly IBookmarkLocation[] _bookmarks;

            /// <summary>
            /// A reference to the auto hide control this operator is associated with.
            /// </summary>
            private readonly RsAutoHideControl _target;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// The bookmarks are the existing bookmark locations. Any that point at a view being
            /// dropped are removed once the drop completes.
            /// </summary>
            protected DirectionalDropOperator(RsAutoHideControl target, IBookmarkLocation[] bookmarks)
            {
                _target = target;
                _bookmarks = bookmarks;

                // Screen bounds are captured once, at construction. If the control later moves or
                // resizes, the value is stale until a new drop area is created.
                Point a = target.PointToScreen(new Point(0, 0));
                Point b = target.PointToScreen(new Point(target.ActualWidth, target.ActualHeight));
                ScreenBounds = new Rect(a, b);
            }

            #endregion Constructors

            #region Properties

            protected abstract Dock Dock { get; }

            public override Rect ScreenBounds { get; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// This returns the highlight shown while dragging. It is a full-area, edge-strip or
            /// in-group preview, depending on the current root layout.
            /// </summary>
            public override DropPreview CalculatePreviewGeometry(RsViewGroupControl group)
            {
                // Top and bottom docks stack groups vertically; left and right docks stack them
                // side by side.
                Orientation desired = Orientation.Vertical;
                if (Dock == Dock.Left || Dock == Dock.Right)
                {
                    desired = Orientation.Horizontal;
                }

                RsDockGroupControl rootGroup = _target.Child as RsDockGroupControl;
                // With no child, or a root group with nothing visible, the preview covers the
                // whole padded area. For example, a 400 by 300 control with 5 padding all round
                // gives a 390 by 290 rectangle at (5, 5).
                if (_target.Child == null || (rootGroup != null && rootGroup.VisibleItemCount == 0))
                {
                    Thickness padding = _target.Padding;
                    Rect uvrect = new Rect()
                    {
                        X = padding.Left,
                        Y = padding.Top,
                        Width = _target.ActualWidth - padding.Left - padding.Right,
                        Height = _target.ActualHeight - padding.Top - padding.Bottom
                    };

                    return new DropPreview()
                    {
                        Geometry = new RectangleGeometry(uvrect),
                        Target = _target
                    };
                }

                // A collapsed child takes no space, so the drop is previewed over the whole padded
                // area, as if the control were empty.
                if (_target.Child.Visibility == Visibility.Collapsed)
                {
                    Thickness padding = _target.Padding;
                    Rect uvrect = new Rect()
                    {
                        X = padding.Left,
                        Y = padding.Top,
                        Width = _target.ActualWidth - padding.Left - padding.Right,
                        Height = _target.ActualHeight - padding.Top - padding.Bottom
                    };

                    return new DropPreview()
                    {
                        Geometry = new RectangleGeometry(uvrect),
                        Target = _target
                    };
                }

                // A new root group will be needed here: there is no dock group, the orientation is
                // wrong, or only one item is visible. The preview is therefore a strip along the
                // chosen edge of the whole control.
                if (rootGroup == null || rootGroup.Orientation != desired || rootGroup.VisibleItemCount == 1)
                {
                     UVRect target = new UVRect(Dock, _target);
                    // The strip spans the target's full depth but keeps the dropped group's
                    // length.
                    UVRect container = new UVRect(Dock, group) { Depth = target.Depth };
                    // The strip never takes more than half the target. For example, a 500-long
                    // target caps a 320-long group at 250.
                    if (container.Length > target.Length * 0.5)
                    {
                        container.Length = target.Length * 0.5;
                    }

                    if (Dock == Dock.Bottom || Dock == Dock.Right)
                    {
                        // For bottom or right, the strip is moved to the far end. For example, a
                        // 500 target with a 250 strip starts at 250.
                        container.U = target.Length - container.Length;
                    }

                    // The padding offset is added after positioning. V is offset by the right
                    // padding rather than the top.
                    container.U += _target.Padding.Left;
                    container.V += _target.Padding.Right;
                    return new DropPreview()
                    {
                        Geometry = new RectangleGeometry(container.ToRect()),
                        Target = _target
                    };
                }

                // Here the root group already runs the right way with several visible items. The
                // preview is a slot at one end of its stack panel.
                UVRect targetGroup = new UVRect(Dock, rootGroup);
                UVRect droppedGroup = new UVRect(Dock, group);
                if (droppedGroup.Length > targetGroup.Length * 0.5)
                {
                    droppedGroup.Length = targetGroup.Length * 0.5;
                }

                // Top and left insert at index 0; bottom and right append after the last item.
                int index = 0;
                if (Dock == Dock.Bottom || Dock == Dock.Right)
                {
                    index = rootGroup.Items.Count;
                }

                // The stack panel is given the dropped group's minimum length, so the previewed
                // slot can respect it.
                double minLength = RsSplitterStackPanel.GetMinimumLength(group);
                Rect rect = rootGroup.StackPanel.Preview(index, droppedGroup.Length, minLength);
                return new DropPreview()
                {
                    Geometry = new RectangleGeometry(rect),
                    Target = rootGroup
                };
            }

            /// <summary>
            /// The dropped group's items move into a fresh group of the same kind, which is then
            /// docked at the chosen edge of the root group.
            /// </summary>
            protected override RsViewGroupControl DoDropOverride(RsViewGroupControl group)
            {
                // The selection is read before the items are moved out, then restored on the new
                // group afterwards.
                object selectedItem = group.SelectedItem;
                // Both sizes are measured before the move, while the dropped group still has its
                // laid-out size.
                UVRect droppedGroup = new UVRect(Dock, group);
                UVRect targetGroup = new UVRect(Dock, _target);
                List<FrameworkElement> items = HandleBookmarksAndCollectItems(group);
                RsViewGroupControl newGroup = group.CreateInstance(Manager.Factory);
                foreach (FrameworkElement item in items)
                {
                    newGroup.Items.Add(item);
                }

                // This may wrap the current child in a new root group, so it must run before any
                // insertion.
                RsDockGroupControl rootGroup = EnsureRootDockGroup();
                if (rootGroup.Items.Count == 0)
                {
                    // The first item in an empty root group gets no explicit length, so the
                    // half-size cap only applies when sharing space.
                    rootGroup.Items.Add(newGroup);
                }
                else
                {
                    // The dropped length is capped at half the padded target length, to match the
                    // preview shown during the drag.
                    if (droppedGroup.Length > targetGroup.Length * 0.5)
                    {
                        droppedGroup.Length = targetGroup.Length * 0.5;
                    }

                    // The pixel length is converted into the root group's own length units before
                    // it is stored on the new group.
                    SplitterStackPanelLength length = rootGroup.GetLengthForActualSize(droppedGroup.Length);
                    RsSplitterStackPanel.SetLength(newGroup, length);
                    if (Dock == Dock.Bottom || Dock == Dock.Right)
                    {
                        rootGroup.Items.Add(newGroup);
                    }
                    else
                    {
                        rootGroup.Items.Insert(0, newGroup);
                    }
                }

                newGroup.SelectedItem = selectedItem;
                return newGroup;
            }

            /// <summary>
            /// Only bookmarks whose view is among the moved views are removed, so views now docked
            /// here do not leave stale placeholders.
            /// </summary>
            private void CleanUpBookmarks(HashSet<RsDockingView> views)
            {
                foreach (IBookmarkLocation location in _bookmarks)
                {
                    if (views.Contains(location.Bookmark.View))
                    {
                        location.Group.Items.Remove(location.Bookmark);
                    }
                }
            }

            /// <summary>
            /// This returns the current root group when its orientation matches. Otherwise it puts
            /// a new root group in place and moves the current child into it.
            /// </summary>
            private RsDockGroupControl EnsureRootDockGroup()
            {
                Orientation orientation = Orientation.Vertical;
                if (Dock == Dock.Left || Dock == Dock.Right)
                {
                    orientation = Orientation.Horizontal;
                }

                RsDockGroupControl rootGroup = _target.Child as RsDockGroupControl;
                if (rootGroup != null && rootGroup.Orientation == orientation)
                {
                    return rootGroup;
                }

                rootGroup = Manager.Factory.CreateDockGroupControl();
                rootGroup.Orientation = orientation;
                UIElement existingRoot = _target.Child;
                if (existingRoot != null)
                {
                    // The child is detached from the border first, because an element cannot have
                    // two parents when it is added to the new group.
                    _target.Child = null;
                    rootGroup.Items.Add(existingRoot);
                }

                _target.Child = rootGroup;
                return rootGroup;
            }

            /// <summary>
            /// This moves every visible item out of the group, keeping their original order.
            /// </summary>
            private List<FrameworkElement> HandleBookmarksAndCollectItems(RsViewGroupControl group)
            {
                // Bookmarks are only left behind when the group being dropped was not already
                // docked.
                bool createBookmark = !DockingProperties.GetIsDocked(group);
                HashSet<RsDockingView> views = new HashSet<RsDockingView>();
                List<FrameworkElement> items = new List<FrameworkElement>();
                // The loop walks backwards because items are removed by index. Bookmarks appended
                // at the end are never reached, since the index only goes down from the original
                // count.
                for (int i = group.Items.Count - 1; i >= 0; --i)
                {
                    FrameworkElement item = (FrameworkElement)group.Items[i];
                    if (item.Visibility != Visibility.Visible)
                    {
                        // Hidden or collapsed items stay in the source group and are not moved.
                        continue;
                    }

                    RsViewGroupItemControl itemControl = item as RsViewGroupItemControl;
                    RsDockingView view = itemControl?.View;
                    if (view != null)
                    {
                        if (createBookmark)
                        {
                            RsViewGroupItemBookmark bookmark = Manager.Factory.CreateBookmarkControl();
                            bookmark.Priority = Primitives.Operators.ViewOperator.GetNextBookmarkPriority(Manager, view);
                            bookmark.View = view;
                            group.Items.Add(bookmark);
                        }

                        views.Add(view);
                    }

                    group.Items.RemoveAt(i);
                    // Each item is inserted at the front, because the loop runs backwards; this
                    // keeps the original order.
                    items.Insert(0, item);
                }

                CleanUpBookmarks(views);
                return items;
            }

            #endregion Methods

            #region Structs

            /// <summary>
            /// This is a rectangle in dock-relative terms. Length runs across the dock edge (height
            /// for top and bottom, width for left and right), Depth runs along it, and U and V are
            /// the matching offsets.
            /// </summary>
            private struct UVRect
            {
                #region Fields

                /// <summary>
                /// A value indicating the dock direction this uv rect is to be laid out for.
                /// </summary>
                private readonly Dock _dock;

                #endregion Fields

                #region Constructors

                public UVRect(Dock dock, RsViewGroupControl group)
                    : this()
                {
                    _dock = dock;
                    if (dock == Dock.Top || dock == Dock.Bottom)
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

                public UVRect(Dock dock, RsAutoHideControl target)
                    : this()
                {
                    _dock = dock;
                    Thickness padding = target.Padding;
                    if (dock == Dock.Top || dock == Dock.Bottom)
                    {
                        // The padded interior is used, so lengths are compared against the area
                        // the child can actually occupy.
                        this.Depth = (target.ActualWidth - (padding.Left + padding.Right));
                        this.Length = (target.ActualHeight - (padding.Top + padding.Bottom));
                    }
                    else
                    {
                        this.Depth = (target.ActualHeight - (padding.Top + padding.Bottom));
                        this.Length = (target.ActualWidth - (padding.Left + padding.Right));
                    }
                }

                public UVRect(Dock dock, RsDockGroupControl group)
                    : this()
                {
                    _dock = dock;
                    if (dock == Dock.Top || dock == Dock.Bottom)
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

                #endregion Constructors

                #region Properties

                public double Depth { get; set; }

                public double Length { get; set; }

                public double U { get; set; }

                public double V { get; set; }

                #endregion Properties

                #region Methods

                public Rect ToRect()
                {
                    // For top and bottom docks, U is the Y offset and Length is the height; ToRect
                    // swaps them back into screen axes.
                    if (_dock == Dock.Bottom || _dock == Dock.Top)
                    {
                        return CreateVerticalRect();
                    }

                    return CreateHorizontalRect();
                }

                private Rect CreateHorizontalRect()
                {
                    return new Rect(U, V, Length, Depth);
                }

                private Rect CreateVerticalRect()
                {
                    return new Rect(V, U, Depth, Length);
                }

                #endregion Methods
            }

            #endregion Structs

            #region Nested Types

            /// <summary>
            /// Represents a drop operator that docks views to the bottom of the auto hide control.
            /// </summary>
            public class Bottom : DirectionalDropOperator
            {
                #region Constructors

                public Bottom(RsAutoHideControl container, DropAreaCreationArgs arguments)
                    : base(container, arguments.Bookmarks)
                {
                    this.DroppedGroup = arguments.Dropped;
                    this.Manager = arguments.Manager;
                }

                #endregion Constructors

                #region Properties

                /// <summary>
                /// Gets the dock direction this drop operator represents.
                /// </summary>
                public override DropTargetType Type
                {
                    get { return DropTargetType.Bottom; }
                }

                protected override Dock Dock
                {
                    get { return Dock.Bottom; }
                }

                protected override RsViewGroupControl DroppedGroup { get; }

                protected override RsDockingManager Manager { get; }

                #endregion Properties
            }

            /// <summary>
            /// Represents a drop operator that docks views to the left of the auto hide control.
            /// </summary>
            public class Left : DirectionalDropOperator
            {
                #region Constructors

                public Left(RsAutoHideControl container, DropAreaCreationArgs arguments)
                    : base(container, arguments.Bookmarks)
                {
                    this.DroppedGroup = arguments.Dropped;
                    this.Manager = arguments.Manager;
                }

                #endregion Constructors

                #region Properties

                /// <summary>
                /// Gets the dock direction this drop operator represents.
                /// </summary>
                public override DropTargetType Type
                {
                    get { return DropTargetType.Left; }
                }

                protected override Dock Dock
                {
                    get { return Dock.Left; }
                }

                protected override RsViewGroupControl DroppedGroup { get; }

                protected override RsDockingManager Manager { get; }

                #endregion Properties
            }

            /// <summary>
            /// Represents a drop operator that docks views to the right of the auto hide control.
            /// </summary>
            public class Right : DirectionalDropOperator
            {
                #region Constructors

                public Right(RsAutoHideControl container, DropAreaCreationArgs arguments)
                    : base(container, arguments.Bookmarks)
                {
                    this.DroppedGroup = arguments.Dropped;
                    this.Manager = arguments.Manager;
                }

                #endregion Constructors

                #region Properties

                /// <summary>
                /// Gets the dock direction this drop operator represents.
                /// </summary>
                public override DropTargetType Type
                {
                    get { return DropTargetType.Right; }
                }

                protected override Dock Dock
                {
                    get { return Dock.Right; }
                }

                protected override RsViewGroupControl DroppedGroup { get; }

                protected override RsDockingManager Manager { get; }

                #endregion Properties
            }

            /// <summary>
            /// Represents a drop operator that docks views to the top of the auto hide control.
            /// </summary>
            public class Top : DirectionalDropOperator
            {
                #region Constructors

                public Top(RsAutoHideControl container, DropAreaCreationArgs arguments)
                    : base(container, arguments.Bookmarks)
                {
                    this.DroppedGroup = arguments.Dropped;
                    this.Manager = arguments.Manager;
                }

                #endregion Constructors

                #region Properties

                /// <summary>
                /// Gets the dock direction this drop operator represents.
                /// </summary>
                public override DropTargetType Type
                {
                    get { return DropTargetType.Top; }
                }

                protected override Dock Dock
                {
                    get { return Dock.Top; }
                }

                protected override RsViewGroupControl DroppedGroup { get; }

                protected override RsDockingManager Manager { get; }

                #endregion Properties
            }

            #endregion Nested Types
        }

        /// <summary>
        /// Represents a drop area that handles the docking positions for the autohide control.
        /// </summary>
        private class DropArea : IDropArea
        {
            #region Fields

            /// <summary>
            /// The control that area is attached to.
            /// </summary>
            private readonly RsAutoHideControl _container;

            /// <summary>
            /// The possible drop targets.
            /// </summary>
            private readonly IDropTarget[] _targets;

            #endregion Fields

            #region Constructors

            public DropArea(RsAutoHideControl container, DropAreaCreationArgs arguments)
            {
                _container = container;
                _targets = CreateTargets(container, arguments);
            }

            #endregion Constructors

            #region Methods

            private static IDropTarget[] CreateTargets(RsAutoHideControl container, DropAreaCreationArgs arguments)
            {
                // The four operators are built once per drop area and reused for every group
                // dragged over it.
                return new IDropTarget[]
                {
                    new DirectionalDropOperator.Bottom(container, arguments),
                    new DirectionalDropOperator.Left(container, arguments),
                    new DirectionalDropOperator.Right(container, arguments),
                    new DirectionalDropOperator.Top(container, arguments)
                };
            }

            /// <summary>
            /// This is recomputed on each call, unlike the operators' bounds, which are captured
            /// when the operators are built.
            /// </summary>
            Rect IDropArea.CalculateScreenBounds()
            {
                Point bottomRight = new Point(_container.ActualWidth, _container.ActualHeight);
                Point topLeft = _container.PointToScreen(new Point(0, 0));
                Point screenBottomRight = _container.PointToScreen(bottomRight);
                return new Rect(topLeft, screenBottomRight);
            }

            IReadOnlyList<IDropTarget> IDropArea.CreateDropTargets(RsViewGroupControl group)
            {
                // The dragged group is ignored; every group gets the same four targets.
                return _targets;
            }
            #endregion Methods
        }

        #endregion Classes
    }
}
