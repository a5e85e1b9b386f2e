using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Scroll Pad control
    /// </summary>
    public class RsScrollPad : Control
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="IsDragging"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, bool> _isDragging;

        /// <summary>
        /// The private field used for the <see cref="MaximumValue"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, double> _maximumValue;

        /// <summary>
        /// The private field used for the <see cref="MaxScrollSize"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, double> _maxScrollSize;

        /// <summary>
        /// The private field used for the <see cref="MinimumValue"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, double> _minimumValue;

        /// <summary>
        /// The private field used for the <see cref="MinScrollSize"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, double> _minScrollSize;

        /// <summary>
        /// The private field used for the <see cref="Orientation"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, Orientation> _orientation;

        /// <summary>
        /// The private field used for the <see cref="ShiftScrollMultiplier"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, double> _shiftScrollMultiplier;

        /// <summary>
        /// The private field used for the <see cref="Step"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, double> _step;

        /// <summary>
        /// The private field used for the <see cref="Value"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsScrollPad, double> _value;

        /// <summary>
        /// Start position of the mouse while dragging the element.
        /// </summary>
        private Point _mouseOrigin;

        /// <summary>
        /// The <see cref="UIElement"/> associated with the mouse dragging.
        /// </summary>
        private UIElement _mouseTarget;

        /// <summary>
        /// The ratio, based on the size of the control, between pixel movement and step
        /// values.
        /// </summary>
        private double _pixelStepRatio;

        /// <summary>
        /// The position of the mouse, from the previous event, in respect to the
        /// <see cref="_mouseTarget"/>.
        /// </summary>
        private Point _previousMousePosition;

        /// <summary>
        /// The number of steps recorded from previous events
        /// </summary>
        private double _previousStepCount;
        #endregion //Fields

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="IsDragging"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty;

        /// <summary>
        /// Identifies the <see cref="MaximumValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumValueProperty;

        /// <summary>
        /// Identifies the <see cref="MaxScrollSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxScrollSizeProperty;

        /// <summary>
        /// Identifies the <see cref="MinimumValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty;

        /// <summary>
        /// Identifies the <see cref="MinScrollSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinScrollSizeProperty;

        /// <summary>
        /// Identifies the <see cref="Orientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;

        /// <summary>
        /// Identifies the <see cref="ShiftScrollMultiplier"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShiftScrollMultiplierProperty;

        /// <summary>
        /// Identifies the <see cref="Step"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StepProperty;

        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;
        #endregion //Dependency Properties

        #region Constructor
        /// <summary>
        /// Initialises static members of the <see cref="RsScrollPad"/> class.
        /// </summary>
        static RsScrollPad()
        {
            // The default style key is overridden so the control picks up its own theme style
            // rather than the base Control style.
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsScrollPad>(FrameworkElement.DefaultStyleKeyProperty);
            // Value is clamped to the range from MinimumValue to MaximumValue by OnCoerceValue
            // every time it is set.
            _value.Initialise(nameof(Value), 0d, OnCoerceValue);
            ValueProperty = _value.Property;
            _minimumValue.Initialise(nameof(MinimumValue), PropertyOptions.None);
            MinimumValueProperty = _minimumValue.Property;
            // With a minimum of zero, a maximum of 10 and a step of 1, the default pad spans ten
            // steps.
            _maximumValue.Initialise(nameof(MaximumValue), 10d);
            MaximumValueProperty = _maximumValue.Property;
            _step.Initialise(nameof(Step), 1d);
            StepProperty = _step.Property;
            _orientation.Initialise(nameof(Orientation), Orientation.Horizontal);
            OrientationProperty = _orientation.Property;
            _isDragging.Initialise(nameof(IsDragging), false, PropertyOptions.ReadOnly);
            IsDraggingProperty = _isDragging.Property;
            _minScrollSize.Initialise(nameof(MinScrollSize), PropertyOptions.None);
            MinScrollSizeProperty = _minScrollSize.Property;
            // Positive infinity means the measured size of the control is never capped unless a
            // maximum is set.
            _maxScrollSize.Initialise(nameof(MaxScrollSize), double.PositiveInfinity);
            MaxScrollSizeProperty = _maxScrollSize.Property;
            // While Shift is held, each crossed step moves Value four times as far by default.
            _shiftScrollMultiplier.Initialise(nameof(ShiftScrollMultiplier), 4d);
            ShiftScrollMultiplierProperty = _shiftScrollMultiplier.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsScrollPad"/> class.
        /// </summary>
        public RsScrollPad()
        {
            // The ratio starts at 1 so step counts are defined even before the first drag measures
            // the control.
            _mouseOrigin = new Point();
            _previousMousePosition = new Point();
            _previousStepCount = 0;
            _pixelStepRatio = 1;
        }
        #endregion //Constructor

        #region Properties

        /// <summary>
        /// Gets a boolean indicating whether the control is currently being dragged.
        /// </summary>
        public Boolean IsDragging
        {
            get { return _isDragging.GetValue(this); }
            private set { _isDragging.SetValue(this, value); }
        }

        public double MaximumValue
        {
            get { return _maximumValue.GetValue(this); }
            set { _maximumValue.SetValue(this, value); }
        }
                
        /// <summary>
        /// Gets or sets maximum amount of pixels for the control to move
        /// </summary>
        public double MaxScrollSize
        {
            get { return _maxScrollSize.GetValue(this); }
            set { _maxScrollSize.SetValue(this, value); }
        }

        public double MinimumValue
        {
            get { return _minimumValue.GetValue(this); }
            set { _minimumValue.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets minimum amount of pixels for the control to move
        /// </summary>
        public double MinScrollSize
        {
            get { return _minScrollSize.GetValue(this); }
            set { _minScrollSize.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the axis dimension on which the control reads mouse movement. By default
        /// this is <c>Horizontal</c>, ie the <c>X</c> axis.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation.GetValue(this); }
            set { _orientation.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets step count modifier while the Shift key is held.
        /// </summary>
        public double ShiftScrollMultiplier
        {
            get { return _shiftScrollMultiplier.GetValue(this); }
            set { _shiftScrollMultiplier.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets increment of value change per mouse move step
        /// </summary>
        public double Step
        {
            get { return _step.GetValue(this); }
            set { _step.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the value of the seleced axis of mouse movement given the max pixel
        /// range.
        /// </summary>
        public double Value
        {
            get { return _value.GetValue(this); }
            set { _value.SetValue(this, value); }
        }
        #endregion //Properties

        /// <summary>
        /// Called after the <see cref="ApplyTemplate"/> method has been called to indicate to
        /// the object that the call has occurred.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Handlers are detached from the previous template part first, so re-templating never
            // leaves an old element still driving this control.
            if (this._mouseTarget != null)
            {
                this._mouseTarget.MouseLeftButtonDown -= this.MouseTargetOnLeftButtonDown;
                this._mouseTarget.MouseLeftButtonUp -= this.MouseTargetOnLeftButtonUp;
                this._mouseTarget.MouseMove -= this.MouseTargetOnMove;
                this._mouseTarget.LostMouseCapture -= this.MouseTargetLostCapture;
            }

            base.OnApplyTemplate();

            // The template may lack a part of this name or of this type; the pad then simply
            // ignores mouse input.
            this._mouseTarget = this.GetTemplateChild("PART_MouseTarget") as UIElement;

            if (this._mouseTarget != null)
            {
                this._mouseTarget.MouseLeftButtonDown += this.MouseTargetOnLeftButtonDown;
                this._mouseTarget.MouseLeftButtonUp += this.MouseTargetOnLeftButtonUp;
                this._mouseTarget.MouseMove += this.MouseTargetOnMove;
                this._mouseTarget.LostMouseCapture += this.MouseTargetLostCapture;
            }
        }

        #region Value Coercion
        /// <summary>
        /// Called when the value dependency property needs to be coerced.
        /// </summary>
        /// <param name="source">The dependency object the value belongs to.</param>
        /// <param name="basevalue">The base value to the coerced.</param>
        /// <returns>The coerced value.</returns>
        private static double OnCoerceValue(DependencyObject source, double basevalue)
        {
            RsScrollPad pad = (RsScrollPad)source;
            // The minimum is applied before the maximum, so if MinimumValue exceeds MaximumValue
            // the result is MaximumValue.
            return Math.Min(Math.Max(pad.MinimumValue, basevalue), pad.MaximumValue);
        }
        #endregion //Value Coercion

        private void EndDrag(UIElement mouseTarget)
        {
            // Button up, lost capture and a move with the button released can all end the same
            // drag; only the first one acts.
            if (!this.IsDragging)
            {
                return;
            }

            // IsDragging is cleared before capture is released, because releasing raises
            // LostMouseCapture, which calls back into this method and must then return early.
            this.IsDragging = false;
            this.Cursor = Cursors.Arrow;
            mouseTarget.ReleaseMouseCapture();
        }

        private double GetPixelStepRatio()
        {
            double currentSize = (this.Orientation == Orientation.Horizontal)
                ? this.ActualWidth
                : this.ActualHeight;

            // The measured size is clamped so very small or very large pads still map to a usable
            // pixel range.
            currentSize = Math.Min(Math.Max(currentSize, this.MinScrollSize), this.MaxScrollSize);
            // With a range of 0 to 10, a step of 1 and a width of 200, this gives 10 / 200 = 0.05
            // steps per pixel, so one step every 20 pixels.
            return Math.Round((this.MaximumValue - this.MinimumValue) / this.Step) / currentSize;
        }

        private double GetStepCountFromPixelValue(double currentPixel)
        {
            // Truncation rounds toward zero, so a position of 39 pixels at a ratio of 0.05 counts
            // as 1 step, not 2.
            return Math.Truncate(currentPixel * this._pixelStepRatio);
        }

        private void MouseTargetLostCapture(object sender, MouseEventArgs e)
        {
            this.EndDrag((UIElement)sender);
        }

        private void MouseTargetOnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement mouseTarget = (UIElement)sender;
            Point startPosition = e.GetPosition(mouseTarget);
            this.StartDrag(mouseTarget, startPosition);
        }

        private void MouseTargetOnLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.EndDrag((UIElement)sender);
        }

        private void MouseTargetOnMove(object sender, MouseEventArgs e)
        {
            if (!this.IsDragging)
            {
                return;
            }

            UIElement mouseTarget = (UIElement)sender;

            // If the button was released outside the capture without an up event reaching here,
            // the drag ends on the next move.
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPosition = e.GetPosition(mouseTarget);
                this.UpdateDrag(currentPosition);
            }
            else
            {
                this.EndDrag(mouseTarget);
            }
        }

        private void StartDrag(UIElement mouseTarget, Point startPosition)
        {
            // A drag starts only when capture succeeds, so moves outside the element still reach
            // the handlers while dragging.
            if (this.IsDragging || !mouseTarget.CaptureMouse())
            {
                return;
            }

            this.IsDragging = true;
            this._mouseOrigin = startPosition;
            this._previousMousePosition = startPosition;
            // The ratio is fixed once per drag, so resizing the pad mid-drag does not change the
            // scale.
            this._pixelStepRatio = this.GetPixelStepRatio();
            switch (this.Orientation)
            {
                case Orientation.Horizontal:
                    // The step count at the press point is the baseline, so pressing alone never
                    // changes Value.
                    this._previousStepCount = this.GetStepCountFromPixelValue(startPosition.X);
                    break;
                case Orientation.Vertical:
                    this._previousStepCount = this.GetStepCountFromPixelValue(startPosition.Y);
                    break;
            }
        }

        private void UpdateCursor(double delta)
        {
            // A zero delta keeps the current cursor, so pauses do not reset the direction shown.
            if (DoubleUtil.IsZero(delta))
            {
                return;
            }

            switch (this.Orientation)
            {
                case Orientation.Horizontal:
                    // Moving right or down shows east or south, matching an increase in the step
                    // count.
                    this.Cursor = delta > 0 ? Cursors.ScrollE : Cursors.ScrollW;
                    break;
                case Orientation.Vertical:
                    this.Cursor = delta > 0 ? Cursors.ScrollS : Cursors.ScrollN;
                    break;
            }
        }

        private void UpdateDrag(Point mousePosition)
        {
            if (!this.IsDragging)
            {
                return;
            }

            double stepCount = 0;
            double delta = 0;
            switch (this.Orientation)
            {
                case Orientation.Horizontal:
                    stepCount = this.GetStepCountFromPixelValue(mousePosition.X);
                    delta = (mousePosition.X - this._previousMousePosition.X);
                    break;
                case Orientation.Vertical:
                    stepCount = this.GetStepCountFromPixelValue(mousePosition.Y);
                    delta = (mousePosition.Y - this._previousMousePosition.Y);
                    break;
            }

            // Value changes only when the pointer crosses a step boundary, not on every pixel of
            // movement.
            double countDifference = stepCount - this._previousStepCount;
            if (DoubleUtil.IsNotZero(countDifference))
            {
                // The baseline advances even when Shift multiplies the change, so the multiplier
                // scales each crossing rather than the total distance from the origin.
                this._previousStepCount = stepCount;
                double multiplier = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)
                    ? this.ShiftScrollMultiplier
                    : 1d;
                // For example, a difference of 2 steps with a step of 1 and Shift held at 4 adds
                // 8, before coercion clamps the result.
                double currentValue = this.Value + (this.Step * countDifference * multiplier);
                if (!DoubleUtil.IsCloseTo(currentValue, this.Value))
                {
                    // SetCurrentValue keeps any binding on Value in place rather than replacing it
                    // with a local value.
                    this.SetCurrentValue(ValueProperty, currentValue);
                }
            }

            this.UpdateCursor(delta);
            // The previous position is stored after the cursor update, because delta is measured
            // against it.
            this._previousMousePosition = mousePosition;
        }
    }
}
