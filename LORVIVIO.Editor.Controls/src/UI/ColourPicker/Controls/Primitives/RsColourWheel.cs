/*
 * A circular hue/saturation picker. Presses and drags in the template's drag area move a picker
 * canvas through one shared TranslateTransform and turn the point into a colour. Changes to
 * SelectedColour made elsewhere move the picker back to the matching point. The angle around the
 * centre gives hue, and the distance from the centre over the radius gives saturation; value is
 * fixed at 1 and alpha is kept from the current colour. A flag set inside CalculateColor stops the
 * colour-changed override from repositioning the picker during its own update. Drag start, drag
 * finish and colour changes are raised as bubbling routed events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    public class RsColourWheel
        : ColourSelectorDragControlBase
    {
        #region Fields
        /// <summary>
        /// Public identifiers, copied from the typed wrappers in the static constructor.
        /// </summary>
        public static readonly RoutedEvent DragFinishedEvent;

        public static readonly RoutedEvent DragStartedEvent;

        public static readonly RoutedEvent SelectedColourChangedEvent;

        /// <summary>
        /// The private reference to the <see cref="DragFinished"/> routed event.
        /// </summary>
        private static readonly RoutedEvent<RsColourWheel, ColourWheelDragFinishedEventArgs>
            _dragFinishedEvent;

        /// <summary>
        /// The private reference to the <see cref="DragStarted"/> routed event.
        /// </summary>
        private static readonly RoutedEvent<RsColourWheel, ColourWheelDragStartedEventArgs>
            _dragStartedEvent;

        /// <summary>
        /// The private reference to the <see cref="SelectedColourChanged"/> routed event.
        /// </summary>
        private static readonly RoutedEvent<RsColourWheel, ColourWheelSelectedColourChangedEventArgs>
            _selectedColourChangedEvent;

        /// <summary>
        /// One transform per instance, reattached to each new template's picker, so the offset
        /// carries over when the template is reapplied.
        /// </summary>
        private readonly TranslateTransform _pickerTransform;
        
        /// <summary>
        /// True only while CalculateColor is setting the colour.
        /// </summary>
        private bool _dontUpdatePositionOnColourChanged;
        
        private FrameworkElement _dragArea;

        private Canvas _picker;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsColourWheel"/> class.
        /// </summary>
        static RsColourWheel()
        {
            RoutedEventExtensions.InitialiseBubbleEvent(
                ref _selectedColourChangedEvent,
                "SelectedColourChanged");
            SelectedColourChangedEvent = _selectedColourChangedEvent.Event;

            RoutedEventExtensions.InitialiseBubbleEvent(
                ref _dragStartedEvent,
                "DragStarted");
            DragStartedEvent = _dragStartedEvent.Event;

            RoutedEventExtensions.InitialiseBubbleEvent(
                ref _dragFinishedEvent,
                "DragFinished");
            DragFinishedEvent = _dragFinishedEvent.Event;
            DefaultStyleKeyProperty.OverrideDefaultValue<RsColourWheel>();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsColourWheel"/> class.
        /// </summary>
        public RsColourWheel()
        {
            // Offsets start at zero. SetPosition and UpdatePickerPosition both write offsets
            // measured from the drag area's centre.
            _pickerTransform = new TranslateTransform {X = 0, Y = 0};
        }
        #endregion Constructors

        #region Events
        public event UIEventHandler<RsColourWheel, ColourWheelDragFinishedEventArgs> DragFinished
        {
            add { _dragFinishedEvent.Add(this, value); }
            remove { _dragFinishedEvent.Remove(this, value); }
        }

        public event UIEventHandler<RsColourWheel, ColourWheelDragStartedEventArgs> DragStarted
        {
            add { _dragStartedEvent.Add(this, value); }
            remove { _dragStartedEvent.Remove(this, value); }
        }

        public event UIEventHandler<RsColourWheel, ColourWheelSelectedColourChangedEventArgs> SelectedColourChanged
        {
            add { _selectedColourChangedEvent.Add(this, value); }
            remove { _selectedColourChangedEvent.Remove(this, value); }
        }
        #endregion Events

        #region Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaching the old parts before looking up new ones means a replaced template keeps
            // no handlers on stale elements, and handlers are never attached twice.
            if (_picker != null)
            {
                _picker.RenderTransform = null;
            }

            if (_dragArea != null)
            {
                _dragArea.MouseLeftButtonDown -= OnDragAreaMouseLeftButtonDown;
                _dragArea.MouseLeftButtonUp -= OnDragAreaMouseLeftButtonUp;
                _dragArea.MouseMove -= OnDragAreaMouseMove;
                _dragArea.LostMouseCapture -= OnDragAreaLostMouseCapture;
                _dragArea.SizeChanged -= OnDragAreaSizeChanged;
            }

            // Both parts are optional. When one is missing its field is null, and the methods that
            // use it return early.
            _picker = GetTemplateChild("PART_Picker") as Canvas;
            if (_picker != null)
            {
                _picker.RenderTransform = _pickerTransform;
            }

            _dragArea = GetTemplateChild("PART_DragArea") as FrameworkElement;
            if (_dragArea != null)
            {
                _dragArea.MouseLeftButtonDown += OnDragAreaMouseLeftButtonDown;
                _dragArea.MouseLeftButtonUp += OnDragAreaMouseLeftButtonUp;
                _dragArea.MouseMove += OnDragAreaMouseMove;
                _dragArea.LostMouseCapture += OnDragAreaLostMouseCapture;
                _dragArea.SizeChanged += OnDragAreaSizeChanged;
                // Places the picker for the current colour at once. If layout has not run yet,
                // ActualWidth is 0 and every offset is 0; the later SizeChanged event repositions
                // the picker.
                SetPosition(_dragArea);
            }
        }

        protected override void OnSelectedColourChanged(Color oldValue, Color newValue)
        {
            // Skipped for changes made by the wheel's own drag, because UpdatePickerPosition has
            // already placed the picker at the clamped pointer spot.
            if (!_dontUpdatePositionOnColourChanged)
            {
                SetPosition(_dragArea);
            }

            var args = new ColourWheelSelectedColourChangedEventArgs(this, oldValue, newValue);
            _selectedColourChangedEvent.Raise(this, args);
        }

        /// <summary>
        /// Clamps the point to the area in whole pixels and treats (r, r) as the centre, where r is
        /// half the width. It takes the first-quadrant angle from the absolute offsets and then
        /// maps it to 0–360 by quadrant. A point outside the circle is projected onto the rim, so
        /// its saturation becomes exactly 1. When calcX is 0 the division gives infinity, and Atan
        /// returns 90°.
        /// </summary>
        private void CalculateColor(Point position)
        {
            if (_dragArea == null)
            {
                return;
            }

            double x = Math.Min(Math.Truncate(position.X), _dragArea.ActualWidth);
            x = Math.Max(x, 0);

            double y = Math.Min(Math.Truncate(position.Y), _dragArea.ActualHeight);
            y = Math.Max(y, 0);

            double thumbRadius = _dragArea.ActualWidth / 2;
            
            // Apply Pythagoras theorem to Origin of x,y to get distance in curr values.
            double calcX = Math.Abs(x - thumbRadius), calcY = Math.Abs(y - thumbRadius);
            // Squared distance, compared with r² below so no square root is needed for the test.
            double calcRadiusSquared = (calcX * calcX) + (calcY * calcY);
            
            // Find the angle (arctangent in radians) to map for hue
            double angleInRads = Math.Atan(calcY / calcX);

            // if this point lies outside the radius of the circle, set it to the boundary
            if (calcRadiusSquared >= (thumbRadius * thumbRadius))
            {
                if (calcX != 0)
                {
                    calcY = thumbRadius * Math.Sin(angleInRads);
                    calcX = thumbRadius * Math.Cos(angleInRads);
                }
                else
                {
                    calcY = thumbRadius;
                }
            }

            // From this point, calculations are applied for each quadrant.
            double saturation = Math.Sqrt((calcX * calcX) + (calcY * calcY));

            // convert arctangent to degree angle.
            angleInRads = (angleInRads * 180 / Math.PI);

            // A zero angle means the point lies on the horizontal through the centre; when it is
            // left of the centre, the hue is 180°.
            if (angleInRads == 0)
            {
                if (x < thumbRadius)
                {
                    angleInRads = 180;
                }
            }

            // Screen y grows downward, so y > r is below the centre. With r = 100: (150,50) stays
            // at 45°, (50,50) becomes 135°, (50,150) becomes 225°, and (150,150) becomes 315°.
            // Directly below the centre is 270°, and directly above stays 90°.
            if (y > thumbRadius)
            {
                if (x == thumbRadius)
                {
                    angleInRads = 270;
                }
                else if (x > thumbRadius)
                {
                    angleInRads = 360 - angleInRads;
                }
                else if (x < thumbRadius)
                {
                    angleInRads = 180 + angleInRads;
                }
            }
            else if (y < thumbRadius)
            {
                if (x < thumbRadius)
                {
                    angleInRads = 180 - angleInRads;
                }
            }

            // The flag spans SetSelectedColourValue so that OnSelectedColourChanged leaves the
            // picker where UpdatePickerPosition put it.
            _dontUpdatePositionOnColourChanged = true;
            // Saturation is distance over radius; for example, (150,50) with r = 100 gives about
            // 70.7 / 100 ≈ 0.71.
            Color colour = ColourUtilities.RgbaFromHsv(
                angleInRads,
                saturation / thumbRadius,
                1,
                SelectedColour.A);
            SetSelectedColourValue(colour);
            _dontUpdatePositionOnColourChanged = false;
        }

        /// <summary>
        /// Ends the drag when capture is lost for any reason other than the button-up handler.
        /// </summary>
        private void OnDragAreaLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                StopDragging((FrameworkElement)sender);
            }
        }

        /// <summary>
        /// A drag starts only if capture succeeds, so moves outside the area still arrive. The
        /// picker jumps to the click point before DragStarted is raised, and marking the event
        /// handled stops it bubbling further.
        /// </summary>
        private void OnDragAreaMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement dragArea = (FrameworkElement)sender;
            if (!IsDragging && dragArea.CaptureMouse())
            {
                IsDragging = true;
                Point mousePosition = e.GetPosition(dragArea);
                UpdatePickerPositionAndColour(mousePosition);
                
                var args = new ColourWheelDragStartedEventArgs(this);
                _dragStartedEvent.Raise(this, args);
                
                e.Handled = true;
            }
        }

        private void OnDragAreaMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDragging)
            {
                StopDragging((FrameworkElement)sender);
            }
        }

        /// <summary>
        /// If the button is found released during a move, for example because the up event went
        /// elsewhere, the drag ends here.
        /// </summary>
        private void OnDragAreaMouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    FrameworkElement dragArea = (FrameworkElement)sender;
                    Point mousePosition = e.GetPosition(dragArea);
                    UpdatePickerPositionAndColour(mousePosition);
                    Mouse.Synchronize();
                }
                else
                {
                    StopDragging((FrameworkElement)sender);
                }
            }
        }

        /// <summary>
        /// The radius follows the width, so the picker is re-placed from the current colour
        /// whenever the area resizes.
        /// </summary>
        private void OnDragAreaSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetPosition((FrameworkElement)sender);
        }

        /// <summary>
        /// The reverse of CalculateColor: the offset is S × r along the hue angle. Hues from 0 to
        /// 180 always end up above the centre (Y ≤ 0) and the rest below. For example, H = 90, S =
        /// 0.5, r = 100 gives X ≈ 0, Y = −50; H = 270 gives Y = +50.
        /// </summary>
        private void SetPosition(FrameworkElement dragArea)
        {
            if (dragArea == null)
            {
                return;
            }

            HsvColour hsv = SelectedColour.ToHsvColour();
            double angle = hsv.H;

            double thumbRadius = dragArea.ActualWidth / 2;
            double distance = hsv.S * thumbRadius;

            double radians = angle * Math.PI / 180;
            double horzDist = Math.Cos(radians) * distance;
            double vertDist = Math.Sin(radians) * distance;

            _pickerTransform.X = horzDist;
            if (angle >= 0 && angle <= 180)
            {
                if (vertDist <= 0)
                {
                    _pickerTransform.Y = vertDist;
                }
                else
                {
                    _pickerTransform.Y = -vertDist;
                }
            }
            else
            {
                if (vertDist >= 0)
                {
                    _pickerTransform.Y = vertDist;
                }
                else
                {
                    _pickerTransform.Y = -vertDist;
                }
            }
        }

        /// <summary>
        /// IsDragging is cleared before the capture is released, so the LostMouseCapture handler
        /// that the release can trigger does not finish the drag a second time.
        /// </summary>
        private void StopDragging(FrameworkElement dragArea)
        {
            IsDragging = false;
            dragArea.ReleaseMouseCapture();

            var args = new ColourWheelDragFinishedEventArgs(this);
            _dragFinishedEvent.Raise(this, args);
        }

        /// <summary>
        /// Unlike CalculateColor, this keeps signed offsets and pulls outside points in to r − 1 so
        /// the picker sits just inside the rim. For example, with r = 100, a press at (250,100) is
        /// clamped to (200,100), giving calcX = 100; that is not less than 99, so the offset
        /// becomes (99, 0).
        /// </summary>
        private void UpdatePickerPosition(Point position)
        {
            if (_dragArea == null)
            {
                return;
            }

            if (position.Y < 0)
            {
                position.Y = 0;
            }

            if (position.X < 0)
            {
                position.X = 0;
            }

            if (position.X > _dragArea.ActualWidth)
            {
                position.X = _dragArea.ActualWidth;
            }

            if (position.Y > _dragArea.ActualHeight)
            {
                position.Y = _dragArea.ActualHeight;
            }

            double thumbRadius = _dragArea.ActualWidth / 2;
            
            // Apply Pythagoras theorem to Origin of x,y to get distance in curr values.
            double calcX = position.X - thumbRadius, calcY = position.Y - thumbRadius;
            double calcRadiusSquared = (calcX * calcX) + (calcY * calcY);

            // if this point lies outside the radius of the circle, set it to the boundaries -1 pixel
            if (calcRadiusSquared >= ((thumbRadius - 1) * (thumbRadius - 1)))
            {
                // A point straight above or below the centre has no angle to use, so only the
                // vertical offset is clamped.
                if (calcX != 0)
                {
                    double tmpangleInRads = Math.Atan(Math.Abs(calcY) / Math.Abs(calcX));
                    calcY = (thumbRadius - 1) * Math.Sin(tmpangleInRads) * (calcY < 0 ? -1 : 1);
                    calcX = (thumbRadius - 1) * Math.Cos(tmpangleInRads) * (calcX < 0 ? -1 : 1);
                }
                else
                {
                    double vert = (calcY < 0 ? -1 : 1);
                    calcY = (thumbRadius - 1) * vert;
                }
            }

            _pickerTransform.X = calcX;
            _pickerTransform.Y = calcY;
        }

        /// <summary>
        /// Position comes first and colour second. The flag in CalculateColor then keeps the picker
        /// at the pointer spot rather than moving it to the point derived back from the colour.
        /// </summary>
        private void UpdatePickerPositionAndColour(Point position)
        {
            UpdatePickerPosition(position);
            CalculateColor(position);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives.RsColourWheel
}
