using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using LORVIVIO.Editor.Controls;
    using LORVIVIO.Editor.UI.Data;
    using Point = System.Windows.Point;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    #endregion // Using Directives

    /// <summary>
    /// Represents a colour selector control that uses a colour cube to select the colour.
    /// </summary>
    public class RsColourCube : ColourSelectorDragControlBase
    {
        #region Constants

        /// <summary>
        /// A <see cref="double"/> representing the number of pixels used as padding between
        /// the hue bar and its parent.
        /// </summary>
        private const double HueBarPadding = 4.0;

        /// <summary>
        /// A <see cref="double"/> representing the pixel width of the hue gradient element.
        /// </summary>
        private const double HueGradientWidth = 8.0;

        /// <summary>
        /// A <see cref="double"/> representing the constant hue bar offset required to offset
        /// the satellite hue bars required to add styling outside the parent container.
        /// </summary>
        private const double HueBarDifference = (2 * HueGradientWidth) + (2 * HueBarPadding);

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Defines the <see cref="DragFinished"/> routed event.
        /// </summary>
        public static readonly RoutedEvent DragFinishedEvent;

        /// <summary>
        /// Defines the <see cref="DragStarted"/> routed event.
        /// </summary>
        public static readonly RoutedEvent DragStartedEvent;

        /// <summary>
        /// Defines the <see cref="HueBarWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HueBarWidthProperty;

        /// <summary>
        /// Defines the <see cref="SelectedColourChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedColourChangedEvent;

        /// <summary>
        /// The event raised when the mouse is released from the control and the left button
        /// was held down at the time.
        /// </summary>
        private static readonly RoutedEvent<RsColourCube, ColourCubeDragFinishedEventArgs> _dragFinishedEvent;

        /// <summary>
        /// The event raised when the mouse is dragging the color cube.
        /// </summary>
        private static readonly RoutedEvent<RsColourCube, ColourCubeDragStartedEventArgs> _dragStartedEvent;

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the
        /// <see cref="RsColourCube.HueBarWidth"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsColourCube, double> _hueBarWidth;

        /// <summary>
        /// The event raised when the selected colour has changed.
        /// </summary>
        private static readonly RoutedEvent<RsColourCube, ColourCubeSelectedColourChangedEventArgs>
            _selectedColourChangedEvent;

        /// <summary>
        /// The translate transform that is being applied to the hue picker once it has been
        /// created to allow it to be dragged and moved.
        /// </summary>
        private readonly TranslateTransform _huePickerTransform;

        /// <summary>
        /// The canvas that is used by the colour cube to represent the entire colour gradient
        /// matrix.
        /// </summary>
        private Canvas _colourCube;

        /// <summary>
        /// The rectangle that is used to represent the background of the colour gradient matrix
        /// and alters its gradient based on the currently selected hue.
        /// </summary>
        private Rectangle _colourRectangle;

        /// <summary>
        /// The rectangle that is used to display a overlay above the colour rectangle image to
        /// allow for a gradient effect to be applied to the whole rectangle as opposed to being
        /// applied to the canvas outline only.
        /// </summary>
        private Rectangle _colourRectangleOverlay;

        /// <summary>
        /// The canvas that is used to represent the colour picker in the colour gradient matrix.
        /// This allows for dragging.
        /// </summary>
        private Canvas _cubePicker;

        /// <summary>
        /// The translate transform that is being applied to the colour picker once it has been
        /// created to allow it to be dragged and moved.
        /// </summary>
        private TranslateTransform _cubePickerTransform;

        /// <summary>
        /// The canvas that is used to represent the hue picker gradient.
        /// This allows for dragging and hovers.
        /// </summary>
        private Canvas _hueGradient;

        /// <summary>
        /// The border that is used to represent the hue picker, this provides the border
        /// around the currently selected hue.
        /// </summary>
        private Border _huePicker;

        /// <summary>
        /// The rectangle that is used to represent the hue.
        /// </summary>
        private Rectangle _hueRectangle;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initialises static members of the <see cref="RsColourCube"/> class.
        /// </summary>
        static RsColourCube()
        {
            // The hue bar width defaults to 40. A change resizes the hue bar parts through
            // SetHueBarElementsWidth.
            _hueBarWidth.Initialise(
                "HueBarWidth",
                40.0,
                OnHueBarWidthChanged);
            HueBarWidthProperty = _hueBarWidth.Property;
            _selectedColourChangedEvent
                .InitialiseBubbleEvent<RsColourCube, ColourCubeSelectedColourChangedEventArgs>(
                    "SelectedColourChanged");
            SelectedColourChangedEvent = _selectedColourChangedEvent.Event;
            _dragStartedEvent.InitialiseBubbleEvent<RsColourCube, ColourCubeDragStartedEventArgs>("DragStarted");
            DragStartedEvent = _dragStartedEvent.Event;
            _dragFinishedEvent.InitialiseBubbleEvent<RsColourCube, ColourCubeDragFinishedEventArgs>("DragFinished");
            DragFinishedEvent = _dragFinishedEvent.Event;
            DefaultStyleKeyProperty.OverrideDefaultValue<RsColourCube>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsColourCube" /> class.
        /// </summary>
        public RsColourCube()
        {
            // The transforms are created once per instance and reattached to each new template's
            // pickers, so picker positions survive a template change.
            _cubePickerTransform = new TranslateTransform(0, 0);
            _huePickerTransform = new TranslateTransform(0, 0);

            // A size change re-lays out every part and repositions both pickers. SetElementSizes
            // reads the template parts directly.
            SizeChanged += OnSizeChanged;
        }
        #endregion // Constructors

        #region Events

        /// <summary>
        /// Raised when the mouse is released from the control.
        /// </summary>
        public event UIEventHandler<RsColourCube, ColourCubeDragFinishedEventArgs> DragFinished
        {
            add { _dragFinishedEvent.Add(this, value); }
            remove { _dragFinishedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Raised when the mouse button is pressed and the pointer starts move.
        /// </summary>
        public event UIEventHandler<RsColourCube, ColourCubeDragStartedEventArgs> DragStarted
        {
            add { _dragStartedEvent.Add(this, value); }
            remove { _dragStartedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Raised when the selected colour has changed.
        /// </summary>
        public event UIEventHandler<RsColourCube, ColourCubeSelectedColourChangedEventArgs>
            SelectedColourChanged
        {
            add { _selectedColourChangedEvent.Add(this, value); }
            remove { _selectedColourChangedEvent.Remove(this, value); }
        }
        #endregion // Events

        #region Properties

        /// <summary>
        /// Gets or sets the width of the hue bar. This is a dependency property.
        /// </summary>
        public double HueBarWidth
        {
            get { return _hueBarWidth.GetValue(this); }
            set { _hueBarWidth.SetValue(this, value); }
        }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Builds the visual tree for the <see cref="ColourSelectorDragControlBase"/> when a new
        /// template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Here the base call comes before the old parts are detached, unlike the channel
            // slider.
            base.OnApplyTemplate();

            if (_colourCube != null)
            {
                _colourCube.MouseLeftButtonDown -= OnCubePickerMouseLeftButtonDown;
                _colourCube.MouseLeftButtonUp -= OnCubePickerMouseLeftButtonUp;
                _colourCube.MouseMove -= OnCubePickerMouseMove;
            }

            if (_hueGradient != null)
            {
                _hueGradient.MouseLeftButtonDown -= OnHuePickerMouseLeftButtonDown;
                _hueGradient.MouseLeftButtonUp -= OnHuePickerMouseLeftButtonUp;
                _hueGradient.MouseMove -= OnHuePickerMouseMove;
            }

            // The same transform instances are reused for the new parts, so they are first removed
            // from the old pickers.
            if (_cubePicker != null)
            {
                _cubePicker.RenderTransform = null;
            }

            if (_huePicker != null)
            {
                _huePicker.RenderTransform = null;
            }

            _colourCube = GetTemplateChild("PART_ColourCube") as Canvas;
            if (_colourCube != null)
            {
                _colourCube.MouseLeftButtonDown += OnCubePickerMouseLeftButtonDown;
                _colourCube.MouseLeftButtonUp += OnCubePickerMouseLeftButtonUp;
                _colourCube.MouseMove += OnCubePickerMouseMove;
            }

            _hueGradient = GetTemplateChild("PART_HueGradient") as Canvas;
            if (_hueGradient != null)
            {
                _hueGradient.MouseLeftButtonDown += OnHuePickerMouseLeftButtonDown;
                _hueGradient.MouseLeftButtonUp += OnHuePickerMouseLeftButtonUp;
                _hueGradient.MouseMove += OnHuePickerMouseMove;
            }

            _cubePicker = GetTemplateChild("PART_CubePicker") as Canvas;
            if (_cubePicker != null)
            {
                _cubePicker.RenderTransform = _cubePickerTransform;
            }

            _huePicker = GetTemplateChild("PART_HuePicker") as Border;
            if (_huePicker != null)
            {
                _huePicker.RenderTransform = _huePickerTransform;
            }

            _hueRectangle = GetTemplateChild("PART_HueRectangle") as Rectangle;
            if (_hueRectangle != null)
            {
                // The hue brush is frozen and never changes after this point.
                _hueRectangle.Fill = CreateHueGradientBrush();
            }

            _colourRectangle = GetTemplateChild("PART_ColourRect") as Rectangle;
            if (_colourRectangle != null)
            {
                // The cube brush runs from white on the left to the stop at offset 1.
                // UpdateCubeGradient overwrites that second stop with the current hue, so this
                // brush must stay unfrozen.
                _colourRectangle.Fill = CreateColourCubeGradient();
            }

            _colourRectangleOverlay = GetTemplateChild("PART_ColourRectOverlay") as Rectangle;

            // Sizes must be set before the pickers are positioned, because the positions are
            // computed from the part widths and heights.
            SetElementSizes();
            SetPickersToSelectedColour();
            UpdateCubeGradient();
        }

        /// <summary>
        /// Called whenever the size of this window changes.
        /// </summary>
        /// <param name="sender">The <see cref="object"/> sending the event.</param>
        /// <param name="e">
        /// A <see cref="SizeChangedEventArgs"/> class containing the event data for this event.
        /// </param>
        public void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetElementSizes();
        }

        /// <summary>
        /// Sets the cube and hue pickers to the the position that represents the current
        /// selected colour.
        /// </summary>
        public void SetPickersToSelectedColour()
        {
            if (_hueGradient == null || _hueGradient == null)
            {
                return;
            }

            var hsv = SelectedColour.ToHsvColour();

            // Hue 0 sits at the bottom and 360 at the top, matching the hue brush, which runs from
            // bottom to top. For example, with a bar 200 high and a picker 10 high the range is
            // 190, and a hue of 90 gives 0.25, so Y = 0.75 × 190 = 142.5.
            double hueVerticalRange = _hueGradient.Height - _huePicker.Height;
            double hTransformMultiplier = (hsv.H / 360.0);
            _huePickerTransform.Y = (1.0 - hTransformMultiplier) * hueVerticalRange;
            _huePicker.RenderTransform = _huePickerTransform;
            UpdateCubeGradient();

            // Saturation runs left to right and value runs bottom to top. Half the picker size is
            // subtracted so the picker's centre sits on the point. For example, S = 0.5 on a cube
            // 200 wide with a picker 10 wide gives X = 95.
            _cubePickerTransform.X = (hsv.S * _colourCube.Width) - (_cubePicker.Width * 0.5);
            _cubePickerTransform.Y = ((1.0 - hsv.V) * _colourCube.Height) - (_cubePicker.Height * 0.5);
        }

        /// <summary>
        /// Called whenever the value of the
        /// <see cref="ColourSelectorDragControlBase.SelectedColour"/> property is changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old colour value the selected colour was set to.
        /// </param>
        /// <param name="newValue">
        /// The new value the selected colour is now set to.
        /// </param>
        protected override void OnSelectedColourChanged(Color oldValue, Color newValue)
        {
            // The event is raised for every change to SelectedColour, including each step of a
            // drag, because CalculateColour sets the colour while dragging. The pickers are only
            // placed from the colour outside a drag, since grey or black carries no hue.
            if (!IsDragging)
            {
                SetPickersToSelectedColour();
            }
            _selectedColourChangedEvent.Raise(
                this, new ColourCubeSelectedColourChangedEventArgs(this, oldValue, newValue));
        }

        /// <summary>
        /// Callback used when the width of the hue bar has been changed to update the elements
        /// that represent the control.
        /// </summary>
        /// <param name="sender">
        /// The <see cref="DependencyObject"/> that has invoked the callback.
        /// </param>
        /// <param name="oldValue">The old value before the change.</param>
        /// <param name="newValue">The new value after the change.</param>
        private static void OnHueBarWidthChanged(DependencyObject sender, double oldValue, double newValue)
        {
            RsColourCube control = (RsColourCube)sender;
            control.SetHueBarElementsWidth(newValue);
        }

        /// <summary>
        /// Calculates the colour from the current hue, saturation and value based on the current
        /// hue picker pixel offset and the cube picker pixel offset.
        /// </summary>
        private void CalculateColour()
        {
            double rectHeight = _hueGradient.Height - _huePicker.Height;
            double huePosition = _huePickerTransform.Y;
            // This inverts the mapping in SetPickersToSelectedColour. With Y = 142.5 and a range
            // of 190, the hue is (47.5 / 190) × 360 = 90.
            double h = ((rectHeight - huePosition) / rectHeight) * 360.0;

            // Half the picker size is added back so the calculation uses the picker's centre
            // rather than its top-left corner.
            double cubePosition = _cubePickerTransform.X + (_cubePicker.Width * 0.5);
            double s = cubePosition / _colourRectangle.Width;

            cubePosition = _cubePickerTransform.Y + (_cubePicker.Height * 0.5);
            double v = 1.0 - (cubePosition / _colourRectangle.Height);

            // Alpha is carried over from the current colour, because dragging changes only hue,
            // saturation and value.
            Color newColour = ColourUtilities.RgbaFromHsv(h, s, v, SelectedColour.A);
            SetSelectedColourValue(newColour);
            UpdateCubeGradient();
        }

        /// <summary>
        /// Creates the initial colour gradient brushes to be used with the colour cube rectangle.
        /// </summary>
        /// <returns>
        /// The newly created brush for the colour cube.
        /// </returns>
        private LinearGradientBrush CreateColourCubeGradient()
        {
            return new LinearGradientBrush
            {
                StartPoint = new Point(0.0, 0.5),
                EndPoint = new Point(1.0, 0.5),
                GradientStops
                    =
                    {
                        new GradientStop(Color.FromArgb(255, 255, 255, 255), 0.0),
                        new GradientStop(Color.FromArgb(255, 0, 0, 0), 1.0)
                    }
            };
        }

        /// <summary>
        /// Creates the hue gradient to be used with the hue rectangle.
        /// </summary>
        /// <returns>
        /// A linear gradient brush that contains a rainbow gradient.
        /// </returns>
        private LinearGradientBrush CreateHueGradientBrush()
        {
            LinearGradientBrush brush = new LinearGradientBrush()
            {
                StartPoint = new System.Windows.Point(0.5, 1.0),
                EndPoint = new System.Windows.Point(0.5, 0.0)
            };

            IReadOnlyList<Color> colourSpectrum = ColourUtilities.GenerateHsvSpectrum(30);
            int colourNum = colourSpectrum.Count;
            // The stops are spaced evenly at i / count, starting from 0.
            double colourOffset = 1.0 / colourNum;
            for (int i = 0; i < colourNum; i++)
            {
                brush.GradientStops.Add(new GradientStop(colourSpectrum[i], i * colourOffset));
            }

            // The last stop is moved to 1.0 so the spectrum reaches the top of the bar. Otherwise
            // it would end at (count - 1) / count.
            brush.GradientStops[colourNum - 1].Offset = 1.0;
            // Freezing makes the brush immutable, so nothing may modify its stops afterwards.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Called whenever the user holds the left mouse button down over the cube picker request that we start dragging.
        /// </summary>
        /// <param name="sender">The object that sent this event.</param>
        /// <param name="e">The event arguments from the event</param>
        private void OnCubePickerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position and colour are set before capture, so a single click already picks a
            // colour. Capture keeps move events arriving after the pointer leaves the canvas.
            // IsDragging is set first, so this first step keeps the pickers where they were put.
            IsDragging = true;
            UpdateCubePickerPositionAndColour(e.GetPosition(_colourCube));
            _colourCube.CaptureMouse();
            _dragStartedEvent.Raise(this, new ColourCubeDragStartedEventArgs(this));
            e.Handled = true;
        }

        /// <summary>
        /// Called whenever the user releases the left mouse button while dragging the cube picker.
        /// </summary>
        /// <param name="sender">The object that sent this event.</param>
        /// <param name="e">The event arguments from the event</param>
        private void OnCubePickerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Refreshes the gradient once more on release. Capture is released and the drag ends
            // on every button-up over the cube.
            UpdateCubeGradient();
            _colourCube.ReleaseMouseCapture();
            IsDragging = false;

            _dragFinishedEvent.Raise(this, new ColourCubeDragFinishedEventArgs(this));
            e.Handled = true;
        }

        /// <summary>
        /// Called whenever the mouse moves causing the picker to update based on the current hue.
        /// </summary>
        /// <param name="sender">The object that sent this event.</param>
        /// <param name="e">The event arguments from the event</param>
        private void OnCubePickerMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this._colourCube.IsMouseCaptured)
            {
                UpdateCubePickerPositionAndColour(e.GetPosition(_colourCube));
                // Moving the picker's transform does not by itself re-evaluate what lies under the
                // mouse. Synchronize forces that re-evaluation.
                Mouse.Synchronize();
            }
        }

        /// <summary>
        /// Called whenever the user holds the left mouse button down over the hue picker request that we start dragging.
        /// </summary>
        /// <param name="sender">The object that sent this event.</param>
        /// <param name="e">The event arguments from the event</param>
        private void OnHuePickerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsDragging = true;
            UpdateHuePickerPositionAndColour(e.GetPosition(_hueGradient));
            _hueGradient.CaptureMouse();

            _dragStartedEvent.Raise(this, new ColourCubeDragStartedEventArgs(this));
            e.Handled = true;
        }

        /// <summary>
        /// Called whenever the user releases the left mouse button while dragging the hue picker.
        /// </summary>
        /// <param name="sender">The object that sent this event.</param>
        /// <param name="e">The event arguments from the event</param>
        private void OnHuePickerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateCubeGradient();
            _hueGradient.ReleaseMouseCapture();
            IsDragging = false;

            _dragFinishedEvent.Raise(this, new ColourCubeDragFinishedEventArgs(this));
            e.Handled = true;
        }

        /// <summary>
        /// Called whenever the mouse moves causing the picker to update based on the current hue.
        /// </summary>
        /// <param name="sender">The object that sent this event.</param>
        /// <param name="e">The event arguments from the event</param>
        private void OnHuePickerMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this._hueGradient.IsMouseCaptured)
            {
                UpdateHuePickerPositionAndColour(e.GetPosition(_hueGradient));
                Mouse.Synchronize();
            }
        }

        /// <summary>
        /// Sets all the control element sizes on the colour cube including hue rectangle.
        /// </summary>
        private void SetElementSizes()
        {
            // The square's side is the largest that fits beside the hue bar. With a 300 × 200
            // control and a bar 40 wide, 240 is not greater than 300, so the side is 200. With a
            // 220 × 200 control, 240 > 220, so the side is 180.
            double actualSize = HueBarWidth + ActualHeight > ActualWidth ? ActualWidth - HueBarWidth : ActualHeight;
            // When the control is narrower than the hue bar, the side would be negative, so it is
            // clamped to 0.
            actualSize = DoubleUtil.Clamp(actualSize, 0.0, double.MaxValue);
            _colourCube.Width = actualSize;
            _colourCube.Height = actualSize;
            _colourRectangle.Width = actualSize;
            _colourRectangle.Height = actualSize;
            _colourRectangleOverlay.Width = actualSize;
            _colourRectangleOverlay.Height = actualSize;
            _hueGradient.Height = actualSize;
            _hueRectangle.Height = actualSize;
            // The width is applied after the height, and the pickers are positioned last because
            // they depend on both.
            SetHueBarElementsWidth(HueBarWidth);
            SetPickersToSelectedColour();
        }

        /// <summary>
        /// Sets the width of all the hue bar elements to the specified width.
        /// </summary>
        /// <param name="newValue">The new value to set the widths to.</param>
        private void SetHueBarElementsWidth(double newValue)
        {
            if (_hueGradient != null)
            {
                // The width never drops below HueBarDifference + 1 = 25. For example, a width of
                // 40 gives a gradient 40 wide, a rectangle 16 wide, a picker 32 wide and a picker
                // left offset of -8.
                newValue = newValue < (HueBarDifference + 1.0) ? HueBarDifference + 1.0 : newValue;
                _hueGradient.Width = newValue;
                _hueRectangle.Width = newValue - HueBarDifference;
                _huePicker.Width = newValue - (HueBarPadding * 2);
                // The picker is shifted left by the gradient width so its border extends beyond
                // the bar on both sides.
                Canvas.SetLeft(_huePicker, -(HueGradientWidth));
            }
        }

        /// <summary>
        /// Fills the colour rectangle with the current selected hue at 100% saturation
        /// and value.
        /// </summary>
        private void UpdateCubeGradient()
        {
            if (_colourRectangle == null)
            {
                return;
            }

            // Only stop 1 is replaced, with the current hue at full saturation and value, while
            // stop 0 stays white. The cast expects Fill to be the brush assigned in
            // OnApplyTemplate.
            var hsv = SelectedColour.ToHsvColour();
            hsv.S = 1.0;
            hsv.V = 1.0;
            ((LinearGradientBrush)_colourRectangle.Fill).GradientStops[1].Color = hsv.ToRgbaColour(255);
        }

        /// <summary>
        /// Updates the position of the cube picker transform to the location
        /// based on the specified point.
        /// </summary>
        /// <param name="pos">The position to set the picker to.</param>
        private void UpdateCubePickerPosition(Point pos)
        {
            // Clamping keeps the picker's centre inside the rectangle, so the saturation and value
            // computed from it stay within 0..1.
            pos.X = DoubleUtil.Clamp(pos.X, 0.0, _colourRectangle.Width);
            pos.Y = DoubleUtil.Clamp(pos.Y, 0.0, _colourRectangle.Height);
            _cubePickerTransform.X = pos.X - (_cubePicker.Width * 0.5);
            _cubePickerTransform.Y = pos.Y - (_cubePicker.Height * 0.5);
            _cubePicker.RenderTransform = _cubePickerTransform;
        }

        /// <summary>
        /// Updates both the position of the cube picker and the current
        /// colour based on the specified point.
        /// </summary>
        /// <param name="pos">The position to set the picker and colour to.</param>
        private void UpdateCubePickerPositionAndColour(Point pos)
        {
            UpdateCubePickerPosition(pos);
            CalculateColour();
        }

        /// <summary>
        /// Updates the position of the hue picker transform to the location
        /// based on the specified point.
        /// </summary>
        /// <param name="pos">The position to set the picker to.</param>
        private void UpdateHuePickerPosition(Point pos)
        {
            double maximum = _hueGradient.Height - _huePicker.Height;
            // Clamping to the travel range keeps the hue computed in CalculateColour within
            // 0..360.
            pos.Y = DoubleUtil.Clamp(pos.Y, 0.0, maximum);
            _huePickerTransform.Y = pos.Y;
            _huePicker.RenderTransform = _huePickerTransform;
        }

        /// <summary>
        /// Updates both the position of the hue picker and the current
        /// colour based on the specified point.
        /// </summary>
        /// <param name="pos">The position to set the picker and colour to.</param>
        private void UpdateHuePickerPositionAndColour(Point pos)
        {
            // The position must be updated first, because CalculateColour reads the hue from the
            // transforms.
            UpdateHuePickerPosition(pos);
            CalculateColour();
        }
    #endregion // Methods
    }
} // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
