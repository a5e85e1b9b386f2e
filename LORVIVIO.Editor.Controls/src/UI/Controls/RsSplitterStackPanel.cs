using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Stacks its visible children along its orientation with a grip between each pair that
    /// the user drags to share the space between the two. A child's attached
    /// <see cref="SplitterStackPanelLength"/> gives its size: stretch lengths are sizes, fill
    /// lengths share what the stretch children leave.
    /// </summary>
    public class RsSplitterStackPanel : Panel
    {
        #region Fields
        /// <summary>
        /// Identifies the HideResizeIndicators dependency property.
        /// </summary>
        public static readonly DependencyProperty HideResizeIndicatorsProperty =
            DependencyProperty.Register(nameof(HideResizeIndicators), typeof(bool), typeof(RsSplitterStackPanel),
                new FrameworkPropertyMetadata(false, OnGripPropertyChanged));

        /// <summary>
        /// Identifies the Length attached dependency property.
        /// </summary>
        public static readonly DependencyProperty LengthProperty =
            DependencyProperty.RegisterAttached("Length", typeof(SplitterStackPanelLength), typeof(RsSplitterStackPanel),
                new FrameworkPropertyMetadata(SplitterStackPanelLength.UnitFill, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        /// <summary>
        /// Identifies the MinimumLength attached dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumLengthProperty =
            DependencyProperty.RegisterAttached("MinimumLength", typeof(double), typeof(RsSplitterStackPanel),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        /// <summary>
        /// Identifies the Orientation dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(RsSplitterStackPanel),
                new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure, OnGripPropertyChanged));

        /// <summary>
        /// Identifies the ResizeBehaviour dependency property.
        /// </summary>
        public static readonly DependencyProperty ResizeBehaviourProperty =
            DependencyProperty.Register(nameof(ResizeBehaviour), typeof(SplitterStackPanelResizeBehaviour), typeof(RsSplitterStackPanel),
                new FrameworkPropertyMetadata(SplitterStackPanelResizeBehaviour.Standard));

        /// <summary>
        /// Identifies the ShowResizePreview dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowResizePreviewProperty =
            DependencyProperty.Register(nameof(ShowResizePreview), typeof(bool), typeof(RsSplitterStackPanel),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The thickness of a grip along the orientation of the panel.
        /// </summary>
        private const double GripThickness = 4.0;

        /// <summary>
        /// The grips between the visible children; grip i lies after visible child i.
        /// </summary>
        private readonly List<RsSplitterStackPanelGrip> _grips = new List<RsSplitterStackPanelGrip>();

        /// <summary>
        /// The sizes given to the visible children by the last arrange.
        /// </summary>
        private double[] _arrangedLengths = new double[0];

        /// <summary>
        /// The visible children of the last measure, in order.
        /// </summary>
        private List<UIElement> _visibleChildren = new List<UIElement>();

        /// <summary>
        /// The preview shown while a grip is dragged with <see cref="ShowResizePreview"/> set.
        /// </summary>
        private RsSplitterStackPanelGripPreview _preview;

        /// <summary>
        /// The distance dragged since the drag started, applied at its end when previewing.
        /// </summary>
        private double _pendingDelta;
        #endregion // Fields

        #region Events
        /// <summary>
        /// Occurs when the user finishes dragging a grip.
        /// </summary>
        public event EventHandler ResizingFinished;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the marks on the grips are hidden.
        /// </summary>
        public bool HideResizeIndicators
        {
            get { return (bool)this.GetValue(HideResizeIndicatorsProperty); }
            set { this.SetValue(HideResizeIndicatorsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the direction the children are stacked in.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Gets or sets how a drag changes the lengths of the two children beside a grip:
        /// Standard keeps their kind of length, Resolved stores the sizes they end with.
        /// </summary>
        public SplitterStackPanelResizeBehaviour ResizeBehaviour
        {
            get { return (SplitterStackPanelResizeBehaviour)this.GetValue(ResizeBehaviourProperty); }
            set { this.SetValue(ResizeBehaviourProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a drag shows a preview of the grip and
        /// resizes only when the drag ends.
        /// </summary>
        public bool ShowResizePreview
        {
            get { return (bool)this.GetValue(ShowResizePreviewProperty); }
            set { this.SetValue(ShowResizePreviewProperty, value); }
        }

        /// <inheritdoc />
        protected override int VisualChildrenCount => base.VisualChildrenCount + this._grips.Count;
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Gets the length of the specified child.
        /// </summary>
        public static SplitterStackPanelLength GetLength(UIElement element)
        {
            return (SplitterStackPanelLength)element.GetValue(LengthProperty);
        }

        /// <summary>
        /// Sets the length of the specified child.
        /// </summary>
        public static void SetLength(UIElement element, SplitterStackPanelLength length)
        {
            element.SetValue(LengthProperty, length);
        }

        /// <summary>
        /// Gets the size below which the specified child is not made.
        /// </summary>
        public static double GetMinimumLength(UIElement element)
        {
            return (double)element.GetValue(MinimumLengthProperty);
        }

        /// <summary>
        /// Sets the size below which the specified child is not made.
        /// </summary>
        public static void SetMinimumLength(UIElement element, double length)
        {
            element.SetValue(MinimumLengthProperty, length);
        }

        /// <summary>
        /// Converts a size into a length that gives a child that size beside the current
        /// children: a fill share when fill children take the space, else a stretch length.
        /// </summary>
        /// <param name="size">The size wanted.</param>
        /// <returns>The length giving that size.</returns>
        public SplitterStackPanelLength GetLengthForActualSize(double size)
        {
            double fillShares = 0.0;
            double fillPixels = 0.0;
            for (int i = 0; i < this._visibleChildren.Count && i < this._arrangedLengths.Length; i++)
            {
                SplitterStackPanelLength length = GetLength(this._visibleChildren[i]);
                if (length.IsFill)
                {
                    fillShares += length.Value;
                    fillPixels += this._arrangedLengths[i];
                }
            }

            if (fillShares <= 0.0 || fillPixels <= 0.0)
            {
                return new SplitterStackPanelLength(System.Math.Max(0.0, size));
            }

            return new SplitterStackPanelLength(System.Math.Max(0.0, size) * fillShares / fillPixels, SplitterStackPanelLengthUnitType.Fill);
        }

        /// <summary>
        /// Gets the area, in the coordinates of this panel, a new child of the specified size
        /// would take if inserted before the visible child at the index: at most half the panel,
        /// at least the minimum.
        /// </summary>
        /// <param name="index">The index the child would be inserted at.</param>
        /// <param name="length">The size of the child.</param>
        /// <param name="min">The minimum size of the child.</param>
        /// <returns>The area of the new child.</returns>
        public Rect Preview(int index, double length, double min)
        {
            bool horizontal = this.Orientation == Orientation.Horizontal;
            double total = horizontal ? this.ActualWidth : this.ActualHeight;
            double cross = horizontal ? this.ActualHeight : this.ActualWidth;
            double size = System.Math.Max(min, System.Math.Min(length, total * 0.5));
            size = System.Math.Min(size, total);

            // The new child is shown at the boundary before the child at the index, taking its
            // space from both sides of that boundary in proportion.
            double offset = 0.0;
            int count = System.Math.Min(System.Math.Max(index, 0), this._arrangedLengths.Length);
            for (int i = 0; i < count; i++)
            {
                offset += this._arrangedLengths[i] + GripThickness;
            }

            double start = total <= 0.0 ? 0.0 : offset - (size * offset / total);
            start = System.Math.Max(0.0, System.Math.Min(start, total - size));
            return horizontal ? new Rect(start, 0.0, size, cross) : new Rect(0.0, start, cross, size);
        }

        /// <summary>
        /// Determines whether the specified child takes part in the layout.
        /// </summary>
        /// <param name="element">The child.</param>
        /// <returns>True when the child is laid out; otherwise, false.</returns>
        protected virtual bool IsElementVisible(UIElement element)
        {
            return element.Visibility != Visibility.Collapsed;
        }

        /// <inheritdoc />
        protected override Visual GetVisualChild(int index)
        {
            int childCount = base.VisualChildrenCount;
            return index < childCount ? base.GetVisualChild(index) : this._grips[index - childCount];
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size availableSize)
        {
            this._visibleChildren = new List<UIElement>();
            foreach (UIElement child in this.InternalChildren)
            {
                if (child != null && this.IsElementVisible(child))
                {
                    this._visibleChildren.Add(child);
                }
            }

            this.SyncGrips();
            bool horizontal = this.Orientation == Orientation.Horizontal;
            double total = horizontal ? availableSize.Width : availableSize.Height;
            double cross = horizontal ? availableSize.Height : availableSize.Width;
            double[] lengths = this.ResolveLengths(total);

            double main = 0.0;
            double crossDesired = 0.0;
            for (int i = 0; i < this._visibleChildren.Count; i++)
            {
                UIElement child = this._visibleChildren[i];
                double childMain = Double.IsInfinity(total) ? Double.PositiveInfinity : lengths[i];
                child.Measure(horizontal ? new Size(childMain, cross) : new Size(cross, childMain));
                Size desired = child.DesiredSize;
                main += Double.IsInfinity(total) ? (horizontal ? desired.Width : desired.Height) : lengths[i];
                crossDesired = System.Math.Max(crossDesired, horizontal ? desired.Height : desired.Width);
            }

            foreach (RsSplitterStackPanelGrip grip in this._grips)
            {
                grip.Measure(horizontal ? new Size(GripThickness, cross) : new Size(cross, GripThickness));
            }

            main += GripThickness * this._grips.Count;
            return horizontal ? new Size(main, crossDesired) : new Size(crossDesired, main);
        }

        /// <inheritdoc />
        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = this.Orientation == Orientation.Horizontal;
            double total = horizontal ? finalSize.Width : finalSize.Height;
            double cross = horizontal ? finalSize.Height : finalSize.Width;
            this._arrangedLengths = this.ResolveLengths(total);

            double offset = 0.0;
            for (int i = 0; i < this._visibleChildren.Count; i++)
            {
                double length = this._arrangedLengths[i];
                this._visibleChildren[i].Arrange(horizontal ? new Rect(offset, 0, length, cross) : new Rect(0, offset, cross, length));
                offset += length;
                if (i < this._grips.Count)
                {
                    this._grips[i].Arrange(horizontal ? new Rect(offset, 0, GripThickness, cross) : new Rect(0, offset, cross, GripThickness));
                    offset += GripThickness;
                }
            }

            foreach (UIElement child in this.InternalChildren)
            {
                if (child != null && !this._visibleChildren.Contains(child))
                {
                    child.Arrange(new Rect());
                }
            }

            return finalSize;
        }

        private static void OnGripPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RsSplitterStackPanel panel = (RsSplitterStackPanel)source;
            foreach (RsSplitterStackPanelGrip grip in panel._grips)
            {
                panel.ConfigureGrip(grip);
            }
        }

        /// <summary>
        /// Gives each visible child its size along the panel: stretch children take their size
        /// (all shrunk alike when they do not fit), fill children share the rest by their
        /// shares, and no child is made smaller than its minimum.
        /// </summary>
        private double[] ResolveLengths(double total)
        {
            int count = this._visibleChildren.Count;
            double[] lengths = new double[count];
            if (count == 0)
            {
                return lengths;
            }

            double available = Double.IsInfinity(total) || Double.IsNaN(total) ? 0.0 : System.Math.Max(0.0, total - (GripThickness * (count - 1)));
            double stretch = 0.0;
            double shares = 0.0;
            for (int i = 0; i < count; i++)
            {
                SplitterStackPanelLength length = GetLength(this._visibleChildren[i]);
                if (length.IsFill)
                {
                    shares += length.Value;
                }
                else
                {
                    stretch += length.Value;
                }
            }

            double stretchScale = stretch > available && stretch > 0.0 ? available / stretch : 1.0;
            double remaining = System.Math.Max(0.0, available - (stretch * stretchScale));
            for (int i = 0; i < count; i++)
            {
                SplitterStackPanelLength length = GetLength(this._visibleChildren[i]);
                double size = length.IsFill
                    ? (shares > 0.0 ? remaining * length.Value / shares : 0.0)
                    : length.Value * stretchScale;
                lengths[i] = System.Math.Max(size, GetMinimumLength(this._visibleChildren[i]));
            }

            return lengths;
        }

        private void SyncGrips()
        {
            int wanted = System.Math.Max(0, this._visibleChildren.Count - 1);
            while (this._grips.Count > wanted)
            {
                RsSplitterStackPanelGrip grip = this._grips[this._grips.Count - 1];
                this._grips.RemoveAt(this._grips.Count - 1);
                grip.DragStarted -= this.OnGripDragStarted;
                grip.DragDelta -= this.OnGripDragDelta;
                grip.DragCompleted -= this.OnGripDragCompleted;
                this.RemoveVisualChild(grip);
            }

            while (this._grips.Count < wanted)
            {
                RsSplitterStackPanelGrip grip = new RsSplitterStackPanelGrip();
                this.ConfigureGrip(grip);
                grip.DragStarted += this.OnGripDragStarted;
                grip.DragDelta += this.OnGripDragDelta;
                grip.DragCompleted += this.OnGripDragCompleted;
                this._grips.Add(grip);
                this.AddVisualChild(grip);
            }
        }

        private void ConfigureGrip(RsSplitterStackPanelGrip grip)
        {
            grip.Orientation = this.Orientation;
            grip.HideThumbMarks = this.HideResizeIndicators;
        }

        private void OnGripDragStarted(object sender, DragStartedEventArgs e)
        {
            this._pendingDelta = 0.0;
            if (this.ShowResizePreview)
            {
                this._preview = this._preview ?? new RsSplitterStackPanelGripPreview();
                this._preview.Show((RsSplitterStackPanelGrip)sender);
            }
        }

        private void OnGripDragDelta(object sender, DragDeltaEventArgs e)
        {
            double delta = this.Orientation == Orientation.Horizontal ? e.HorizontalChange : e.VerticalChange;
            RsSplitterStackPanelGrip grip = (RsSplitterStackPanelGrip)sender;
            if (this.ShowResizePreview && this._preview != null)
            {
                // The thumb reports the distance from where the drag started.
                this._pendingDelta = delta;
                Point offset = this.Orientation == Orientation.Horizontal ? new Point(delta, 0) : new Point(0, delta);
                this._preview.Move(grip.PointToScreen(offset));
                return;
            }

            this.ResizeAround(grip, delta);
        }

        private void OnGripDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this._preview != null)
            {
                this._preview.Hide();
                this.ResizeAround((RsSplitterStackPanelGrip)sender, this._pendingDelta);
            }

            this._pendingDelta = 0.0;
            this.ResizingFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the boundary at the specified grip by the distance, taking the space from one
        /// of the two children beside it and giving it to the other, within their minimums.
        /// </summary>
        private void ResizeAround(RsSplitterStackPanelGrip grip, double delta)
        {
            int index = this._grips.IndexOf(grip);
            if (index < 0 || index + 1 >= this._arrangedLengths.Length || delta == 0.0)
            {
                return;
            }

            UIElement before = this._visibleChildren[index];
            UIElement after = this._visibleChildren[index + 1];
            double beforeSize = this._arrangedLengths[index];
            double afterSize = this._arrangedLengths[index + 1];
            double low = GetMinimumLength(before) - beforeSize;
            double high = afterSize - GetMinimumLength(after);
            delta = System.Math.Max(low, System.Math.Min(high, delta));
            if (delta == 0.0)
            {
                return;
            }

            SetLength(before, this.ResizedLength(before, beforeSize, beforeSize + delta));
            SetLength(after, this.ResizedLength(after, afterSize, afterSize - delta));
        }

        private SplitterStackPanelLength ResizedLength(UIElement element, double oldSize, double newSize)
        {
            SplitterStackPanelLength length = GetLength(element);
            newSize = System.Math.Max(0.0, newSize);
            if (this.ResizeBehaviour == SplitterStackPanelResizeBehaviour.Resolved || !length.IsFill)
            {
                return new SplitterStackPanelLength(newSize);
            }

            double share = oldSize <= 0.0 ? length.Value : length.Value * newSize / oldSize;
            return new SplitterStackPanelLength(share, SplitterStackPanelLengthUnitType.Fill);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.RsSplitterStackPanel {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
