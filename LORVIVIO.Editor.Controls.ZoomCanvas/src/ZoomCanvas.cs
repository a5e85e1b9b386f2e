using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls.ZoomCanvas
{
    /// <summary>
    /// A canvas that shows its children zoomed and panned. Children are placed in content
    /// coordinates with Canvas.Left and Canvas.Top; the canvas arranges each at its view position
    /// (see <see cref="ZoomTransform"/>) and scales it through its RenderTransform, which the canvas
    /// owns. It handles the <see cref="ZoomCanvasCommands"/>, zooms with the mouse wheel about the
    /// mouse position and pans while the middle mouse button is held down.
    /// </summary>
    public class ZoomCanvas : Canvas
    {
        #region Fields
        /// <summary>
        /// The zoom factor of one mouse wheel notch.
        /// </summary>
        private const double _wheelZoomFactor = 1.1;

        /// <summary>
        /// The scale every child is rendered with; kept equal to <see cref="Scale"/>.
        /// </summary>
        private readonly ScaleTransform _childTransform = new ScaleTransform(1.0, 1.0);

        /// <summary>
        /// The last mouse position of a middle button pan, or null when not panning.
        /// </summary>
        private Point? _panPosition;
        #endregion // Fields

        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="Scale"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(
                "Scale",
                typeof(Vector),
                typeof(ZoomCanvas),
                new FrameworkPropertyMetadata(
                    new Vector(1.0, 1.0), FrameworkPropertyMetadataOptions.AffectsArrange, OnScaleChanged),
                IsValidScale);

        /// <summary>
        /// Identifies the <see cref="Offset"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register(
                "Offset",
                typeof(Point),
                typeof(ZoomCanvas),
                new FrameworkPropertyMetadata(new Point(0.0, 0.0), FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Identifies the <see cref="ScaleMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleModeProperty =
            DependencyProperty.Register(
                "ScaleMode",
                typeof(ScaleMode),
                typeof(ZoomCanvas),
                new FrameworkPropertyMetadata(ScaleMode.Uniform));

        /// <summary>
        /// Identifies the <see cref="ZoomExtentsMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomExtentsModeProperty =
            DependencyProperty.Register(
                "ZoomExtentsMode",
                typeof(ZoomExtentsMode),
                typeof(ZoomCanvas),
                new FrameworkPropertyMetadata(ZoomExtentsMode.HorizontalAndVertical));
        #endregion // Dependency Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ZoomCanvas"/> class.
        /// </summary>
        public ZoomCanvas()
        {
            this.ClipToBounds = true;
            // A transparent background lets the empty parts of the canvas take mouse input.
            this.Background = Brushes.Transparent;
            this.CommandBindings.Add(new CommandBinding(
                ZoomCanvasCommands.Zoom, this.OnZoomExecuted, this.OnZoomCanExecute));
            this.CommandBindings.Add(new CommandBinding(
                ZoomCanvasCommands.ZoomExtents, this.OnZoomExtentsExecuted));
            this.CommandBindings.Add(new CommandBinding(
                ZoomCanvasCommands.Pan, this.OnPanExecuted, this.OnPanCanExecute));
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Gets or sets the scale of the content on each axis; both factors must be above zero.
        /// </summary>
        public Vector Scale
        {
            get { return (Vector)this.GetValue(ScaleProperty); }
            set { this.SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the scaled content point shown at the top left corner of the canvas.
        /// </summary>
        public Point Offset
        {
            get { return (Point)this.GetValue(OffsetProperty); }
            set { this.SetValue(OffsetProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether zoom extents keeps one factor for both axes.
        /// </summary>
        public ScaleMode ScaleMode
        {
            get { return (ScaleMode)this.GetValue(ScaleModeProperty); }
            set { this.SetValue(ScaleModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets which dimensions zoom extents takes into account.
        /// </summary>
        public ZoomExtentsMode ZoomExtentsMode
        {
            get { return (ZoomExtentsMode)this.GetValue(ZoomExtentsModeProperty); }
            set { this.SetValue(ZoomExtentsModeProperty, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Multiplies the scale by the given factor, keeping the content under the given view
        /// point in place.
        /// </summary>
        public void Zoom(double factor, Point viewPoint)
        {
            Vector scale = this.Scale;
            Vector newScale = new Vector(scale.X * factor, scale.Y * factor);
            this.Offset = ZoomTransform.ZoomAbout(this.Offset, scale, newScale, viewPoint);
            this.Scale = newScale;
        }

        /// <summary>
        /// Moves the content by the given distance in view units.
        /// </summary>
        public void Pan(Vector distance)
        {
            Point offset = this.Offset;
            this.Offset = new Point(offset.X - distance.X, offset.Y - distance.Y);
        }

        /// <summary>
        /// Fits the content of all visible children into the canvas as <see cref="ZoomExtentsMode"/>
        /// and <see cref="ScaleMode"/> say; does nothing while there is no content or no room.
        /// </summary>
        public void ZoomExtents()
        {
            Rect extent = Rect.Empty;
            foreach (UIElement child in this.InternalChildren)
            {
                if (child != null && child.Visibility != Visibility.Collapsed)
                {
                    extent.Union(new Rect(GetContentPosition(child), child.DesiredSize));
                }
            }

            Vector scale;
            Point offset;
            if (ZoomTransform.FitExtents(extent, this.RenderSize, this.ZoomExtentsMode, this.ScaleMode, out scale, out offset))
            {
                this.Scale = scale;
                this.Offset = offset;
            }
        }

        /// <summary>
        /// Arranges each child at the view position of its content position, scaled.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Vector scale = this.Scale;
            Point offset = this.Offset;
            foreach (UIElement child in this.InternalChildren)
            {
                if (child == null)
                {
                    continue;
                }

                child.RenderTransform = _childTransform;
                Point position = ZoomTransform.ToView(GetContentPosition(child), scale, offset);
                child.Arrange(new Rect(position, child.DesiredSize));
            }

            return arrangeSize;
        }

        /// <summary>
        /// Zooms about the mouse position, one wheel factor a notch.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!e.Handled)
            {
                this.Zoom(System.Math.Pow(_wheelZoomFactor, e.Delta / 120.0), e.GetPosition(this));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts a pan when the middle button goes down.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (!e.Handled && e.ChangedButton == MouseButton.Middle && this.CaptureMouse())
            {
                _panPosition = e.GetPosition(this);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pans by the distance the mouse moved since the last move.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_panPosition.HasValue)
            {
                Point position = e.GetPosition(this);
                this.Pan(position - _panPosition.Value);
                _panPosition = position;
            }
        }

        /// <summary>
        /// Ends a pan when the middle button goes up.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Middle && _panPosition.HasValue)
            {
                this.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends a pan when the mouse capture goes.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            _panPosition = null;
        }

        /// <summary>
        /// Gets a child's content position from Canvas.Left and Canvas.Top; unset counts as 0.
        /// </summary>
        private static Point GetContentPosition(UIElement child)
        {
            double left = GetLeft(child);
            double top = GetTop(child);
            return new Point(Double.IsNaN(left) ? 0.0 : left, Double.IsNaN(top) ? 0.0 : top);
        }

        /// <summary>
        /// A scale is valid when both factors are finite and above zero.
        /// </summary>
        private static bool IsValidScale(object value)
        {
            Vector scale = (Vector)value;
            return scale.X > 0.0 && scale.Y > 0.0 && !Double.IsInfinity(scale.X) && !Double.IsInfinity(scale.Y);
        }

        /// <summary>
        /// Keeps the children's render scale equal to the new scale.
        /// </summary>
        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomCanvas canvas = (ZoomCanvas)d;
            Vector scale = (Vector)e.NewValue;
            canvas._childTransform.ScaleX = scale.X;
            canvas._childTransform.ScaleY = scale.Y;
        }

        /// <summary>
        /// Reads a zoom factor from a command parameter: a number or its invariant text.
        /// </summary>
        private static bool TryGetFactor(object parameter, out double factor)
        {
            factor = 0.0;
            if (parameter is double)
            {
                factor = (double)parameter;
            }
            else if (parameter is string)
            {
                Double.TryParse((string)parameter, NumberStyles.Float, CultureInfo.InvariantCulture, out factor);
            }

            return factor > 0.0 && !Double.IsInfinity(factor);
        }
        #endregion // Methods

        #region Command Handlers
        /// <summary>
        /// The zoom command runs when its parameter is a factor above zero.
        /// </summary>
        private void OnZoomCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            double factor;
            e.CanExecute = TryGetFactor(e.Parameter, out factor);
        }

        /// <summary>
        /// Zooms by the parameter's factor about the centre of the canvas.
        /// </summary>
        private void OnZoomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            double factor;
            if (TryGetFactor(e.Parameter, out factor))
            {
                Size size = this.RenderSize;
                this.Zoom(factor, new Point(size.Width / 2.0, size.Height / 2.0));
            }
        }

        /// <summary>
        /// Fits the content into the canvas.
        /// </summary>
        private void OnZoomExtentsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ZoomExtents();
        }

        /// <summary>
        /// The pan command runs when its parameter is a distance.
        /// </summary>
        private void OnPanCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is Vector;
        }

        /// <summary>
        /// Moves the content by the parameter's distance.
        /// </summary>
        private void OnPanExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is Vector)
            {
                this.Pan((Vector)e.Parameter);
            }
        }
        #endregion // Command Handlers
    } // LORVIVIO.Editor.Controls.ZoomCanvas.ZoomCanvas {Class}
} // LORVIVIO.Editor.Controls.ZoomCanvas {Namespace}
