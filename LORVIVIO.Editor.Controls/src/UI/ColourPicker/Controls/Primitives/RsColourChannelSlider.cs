using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using LORVIVIO.Editor.Controls;
    using LORVIVIO.Editor.UI.Data;

    #endregion // Using Directives

    /// <summary>
    /// Represents a colour channel selector control for a single channel of different colour
    /// spaces.
    /// </summary>
    public abstract class RsColourChannelSlider : ColourSelectorDragControlBase
    {
        #region Fields

        /// <summary>
        /// These public fields stay null until the static constructor copies each one from its
        /// typed wrapper below. Nothing may read them before the type is initialised.
        /// </summary>
        public static readonly DependencyProperty BrushProperty;
        public static readonly DependencyProperty ChannelValueProperty;
        public static readonly RoutedEvent DragFinishedEvent;
        public static readonly RoutedEvent DragStartedEvent;
        public static readonly DependencyProperty IsSliderFocusableProperty;
        public static readonly DependencyProperty MaximumValueProperty;
        public static readonly DependencyProperty MinimumValueProperty;
        public static readonly RoutedEvent SelectedColourChangedEvent;

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the
        /// <see cref="RsColourChannelSlider.Brush"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsColourChannelSlider, Brush> _brush;

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the
        /// <see cref="RsColourChannelSlider.ChannelValue"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsColourChannelSlider, int> _channelValue;

        /// <summary>
        /// The event fired when the mouse is released from the slider and the left button was
        /// held down at the time.
        /// </summary>
        private static readonly RoutedEvent<RsColourChannelSlider, ColourChannelSliderDragFinishedEventArgs>
            _dragFinishedEvent;

        /// <summary>
        /// The event fired when the mouse begins dragging the slider.
        /// </summary>
        private static readonly RoutedEvent<RsColourChannelSlider, ColourChannelSliderDragStartedEventArgs>
            _dragStartedEvent;

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the
        /// <see cref="RsColourChannelSlider.IsSliderFocusable"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsColourChannelSlider, bool> _isSliderFocusable;

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the
        /// <see cref="RsColourChannelSlider.MaximumValue"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsColourChannelSlider, int> _maximumValue;

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the
        /// <see cref="RsColourChannelSlider.MinimumValue"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsColourChannelSlider, int> _minimumValue;

        /// <summary>
        /// The event raised when the selected colour has changed.
        /// </summary>
        private static readonly RoutedEvent<RsColourChannelSlider, ColourChannelSliderSelectedColourChangedEventArgs>
            _selectedColourChangedEvent;

        /// <summary>
        /// A value indicating whether the update method should skip or not.
        /// </summary>
        private bool _performingUpdate;

        /// <summary>
        /// The main slider control that is currently displayed on this colour channel slider.
        /// </summary>
        private Slider _slider;

        /// <summary>
        /// The textbox control that is currently displayed on this colour channel slider.
        /// </summary>
        private TextBox _textBox;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initialises static members of the <see cref="RsColourChannelSlider"/> class.
        /// </summary>
        static RsColourChannelSlider()
        {
            // Each wrapper is initialised first, and only then is its Event or Property copied
            // into the public field. Reversing a pair would publish an uninitialised value.
            _selectedColourChangedEvent
                .InitialiseBubbleEvent<RsColourChannelSlider, ColourChannelSliderSelectedColourChangedEventArgs>(
                    "SelectedColourChanged");
            SelectedColourChangedEvent = _selectedColourChangedEvent.Event;
            _dragStartedEvent
                .InitialiseBubbleEvent<RsColourChannelSlider, ColourChannelSliderDragStartedEventArgs>("DragStarted");
            DragStartedEvent = _dragStartedEvent.Event;
            _dragFinishedEvent
                .InitialiseBubbleEvent<RsColourChannelSlider, ColourChannelSliderDragFinishedEventArgs>("DragFinished");
            DragFinishedEvent = _dragFinishedEvent.Event;
            // Brush, MinimumValue and MaximumValue are registered read-only. Only derived classes
            // can write them, through the protected setters, normally from UpdateBrush and
            // UpdateLimits.
            _brush.Initialise("Brush", Brushes.Transparent, PropertyOptions.ReadOnly);
            BrushProperty = _brush.Property;
            _minimumValue.Initialise("MinimumValue", 0, PropertyOptions.ReadOnly);
            MinimumValueProperty = _minimumValue.Property;
            _maximumValue.Initialise("MaximumValue", 0, PropertyOptions.ReadOnly);
            MaximumValueProperty = _maximumValue.Property;
            _isSliderFocusable.Initialise("IsSliderFocusable", true);
            IsSliderFocusableProperty = _isSliderFocusable.Property;
            // ChannelValue has both a change callback and a coercion callback. Coercion clamps
            // every write to the range [MinimumValue, MaximumValue], so the limits must be correct
            // before a value is assigned.
            _channelValue.Initialise(
                "ChannelValue",
                0,
                OnChannelValueChanged,
                CoerceChannelValue);
            ChannelValueProperty = _channelValue.Property;
            // Points the default style lookup at this type so that themes can supply a template
            // containing PART_Slider and PART_TextBox.
            DefaultStyleKeyProperty.OverrideDefaultValue<RsColourChannelSlider>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsColourChannelSlider"/> class.
        /// </summary>
        public RsColourChannelSlider()
        {
            // Sets the limits before any ChannelValue write is coerced. This is a virtual call
            // from a base constructor, so the derived override runs before the derived constructor
            // body and must not depend on state that body sets.
            UpdateLimits();
        }
        #endregion // Constructors

        #region Events

        /// <summary>
        /// Raised when the mouse is released from the control.
        /// </summary>
        public event UIEventHandler<RsColourChannelSlider, ColourChannelSliderDragFinishedEventArgs> DragFinished
        {
            add { _dragFinishedEvent.Add(this, value); }
            remove { _dragFinishedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Raised when the mouse button is pressed and the pointer starts to move by using
        /// mouse or touch actions, or the user presses the arrow keys near the control
        /// thumb.
        /// </summary>
        public event UIEventHandler<RsColourChannelSlider, ColourChannelSliderDragStartedEventArgs> DragStarted
        {
            add { _dragStartedEvent.Add(this, value); }
            remove { _dragStartedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Raised when the selected colour has changed.
        /// </summary>
        public event UIEventHandler<RsColourChannelSlider, ColourChannelSliderSelectedColourChangedEventArgs>
            SelectedColourChanged
        {
            add { _selectedColourChangedEvent.Add(this, value); }
            remove { _selectedColourChangedEvent.Remove(this, value); }
        }
        #endregion // Events

        #region Properties

        /// <summary>
        /// Gets the gradient brush for the current colour channel. This is a dependency
        /// property.
        /// </summary>
        public Brush Brush
        {
            get { return _brush.GetValue(this); }
            protected set { _brush.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the current value for the current channel. This is a dependency property.
        /// </summary>
        public int ChannelValue
        {
            get { return _channelValue.GetValue(this); }
            protected set { _channelValue.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the main slider is focusable. This is a
        /// dependency property.
        /// </summary>
        public bool IsSliderFocusable
        {
            get { return _isSliderFocusable.GetValue(this); }
            set { _isSliderFocusable.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the maximum value that the current colour channel selector is able to represent.
        /// This is a dependency property.
        /// </summary>
        public int MaximumValue
        {
            get { return _maximumValue.GetValue(this); }
            protected set { _maximumValue.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the minimum value that the current colour channel selector is able to represent.
        /// This is a dependency property.
        /// </summary>
        public int MinimumValue
        {
            get { return _minimumValue.GetValue(this); }
            protected set { _minimumValue.SetValue(this, value); }
        }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Builds the visual tree for the <see cref="ColourSelectorDragControlBase"/> when a new
        /// template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Detach from the parts of the previous template before the new ones are fetched.
            // Otherwise re-templating would leave handlers and bindings on elements that are no
            // longer shown.
            if (_slider != null)
            {
                // A freshly created delegate removes the earlier one because delegates compare
                // equal by target and method.
                _slider.RemoveHandler(Thumb.DragCompletedEvent, new RoutedEventHandler(OnDragCompletedEvent));
                _slider.RemoveHandler(Thumb.DragStartedEvent, new RoutedEventHandler(OnDragStartedEvent));
                _slider.PreviewMouseLeftButtonDown -= Slider_OnMouseLeftButtonDownEvent;
                _slider.PreviewMouseLeftButtonUp -= Slider_OnMouseLeftButtonUpEvent;
                _slider.PreviewMouseMove -= Slider_OnMouseMoveEvent;
                BindingOperations.ClearBinding(_slider, Slider.MinimumProperty);
                BindingOperations.ClearBinding(_slider, Slider.MaximumProperty);
            }

            if (_textBox != null)
            {
                _textBox.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(OnTextBoxPreviewKeyDownEvent));
            }

            // The base template logic runs after the old parts are released and before the new
            // parts are looked up.
            base.OnApplyTemplate();

            _slider = GetTemplateChild("PART_Slider") as Slider;
            if (_slider != null)
            {
                // Thumb drag events bubble up from the slider's thumb, so they are caught here on
                // the slider itself.
                _slider.AddHandler(Thumb.DragCompletedEvent, new RoutedEventHandler(OnDragCompletedEvent));
                _slider.AddHandler(Thumb.DragStartedEvent, new RoutedEventHandler(OnDragStartedEvent));
                // Preview handlers see the mouse before the Slider's own handling does. Marking
                // the button-down as handled stops the Slider from moving its value on its own, so
                // this control sets the value itself.
                _slider.PreviewMouseLeftButtonDown += Slider_OnMouseLeftButtonDownEvent;
                _slider.PreviewMouseLeftButtonUp += Slider_OnMouseLeftButtonUpEvent;
                _slider.PreviewMouseMove += Slider_OnMouseMoveEvent;
                // The slider's range follows this control's read-only limits, so a derived class
                // only needs to set MinimumValue and MaximumValue.
                _slider.SetBinding(
                    RangeBase.MinimumProperty, new Binding { Source = this, Path = new PropertyPath("MinimumValue")});
                _slider.SetBinding(
                    RangeBase.MaximumProperty, new Binding { Source = this, Path = new PropertyPath("MaximumValue")});
            }

            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (_textBox != null)
            {
                _textBox.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(OnTextBoxPreviewKeyDownEvent));
            }

            // Order matters here. The limits come first so that the value is coerced against the
            // new range, and the brush is built last from the value just set.
            UpdateLimits();
            UpdateValue();
            UpdateBrush();
        }

        /// <summary>
        /// In inheriting classes implements logic for updating the brushes.
        /// </summary>
        protected abstract void UpdateBrush();

        /// <summary>
        /// In inheriting classes implements logic for updating the colour based on the
        /// newly changed channel value.
        /// </summary>
        protected abstract void UpdateColour();

        /// <summary>
        /// In inheriting classes implements logic for updating the value limits for the current
        /// colour and updates the visual display accordingly.
        /// </summary>
        protected abstract void UpdateLimits();

        /// <summary>
        /// In inheriting classes implements logic for updating the channel value based on the
        /// newly changed colour.
        /// </summary>
        protected abstract void UpdateValue();

        /// <summary>
        /// Updates the limits and value whenever the channel type changes.
        /// </summary>
        /// <param name="s">
        /// A <see cref="DependencyObject"/> reference to the colour channel slider.
        /// </param>
        protected static void OnChannelTypeChanged(DependencyObject s)
        {
            // UpdateValue changes ChannelValue. The update flag makes OnChannelValueChanged return
            // early, so that change is not turned back into a colour change.
            RsColourChannelSlider rgbChannelSlider = (RsColourChannelSlider)s;
            rgbChannelSlider.BeginUpdate();
            rgbChannelSlider.UpdateLimits();
            rgbChannelSlider.UpdateValue();
            rgbChannelSlider.UpdateBrush();
            rgbChannelSlider.FinishUpdate();
        }

        /// <summary>
        /// Sets the flag that indicates when the channel slider is busy updating the content
        /// of the different controls on the slider.
        /// </summary>
        protected void BeginUpdate()
        {
            // This is a plain flag, not a counter. A nested Begin/Finish pair would clear it while
            // the outer update is still running.
            _performingUpdate = true;
        }

        /// <summary>
        /// Sets the flag that indicates when the channel slider is busy updating the content
        /// of the different controls on the slider.
        /// </summary>
        protected void FinishUpdate()
        {
            _performingUpdate = false;
        }

        /// <summary>
        /// Determines whether the channel slider is busy updating the content of the different
        /// controls on the slider.
        /// </summary>
        /// <returns>
        /// True if the different controls on the slider are being updated; otherwise, false.
        /// </returns>
        protected bool IsPerformingUpdate()
        {
            return _performingUpdate;
        }

        /// <summary>
        /// Called whenever the value of the
        /// <see cref="ColourSelectorDragControlBase.SelectedColour"/> property is changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old colour the selected colour was set to.
        /// </param>
        /// <param name="newValue">
        /// The new value the selected colour is now set to.
        /// </param>
        protected override void OnSelectedColourChanged(Color oldValue, Color newValue)
        {
            // Any change to SelectedColour, whether set from outside or through binding, refreshes
            // the channel value and the brush.
            UpdateColourInternal();
        }

        /// <summary>
        /// Calls the inheriting classes update methods.
        /// </summary>
        protected void UpdateColourInternal()
        {
            // Returns early when the colour change came from UpdateColour inside
            // OnChannelValueChanged. This stops the new colour from recomputing the channel value
            // it was derived from.
            if (IsPerformingUpdate())
            {
                return;
            }

            BeginUpdate();
            UpdateValue();
            UpdateBrush();
            FinishUpdate();
        }

        /// <summary>
        /// Coerces the channel value to ensure that it is bound by the channel limits.
        /// </summary>
        /// <param name="s">
        /// A <see cref="DependencyObject"/> reference to the colour channel slider.
        /// </param>
        /// <param name="baseValue">
        /// The value that should be coerced.
        /// </param>
        /// <returns>
        /// The coerced value.
        /// </returns>
        private static int CoerceChannelValue(DependencyObject s, int baseValue)
        {
            RsColourChannelSlider channelSlider = (RsColourChannelSlider)s;
            // Clamps the value into [MinimumValue, MaximumValue]. With a range of 0..255, a value
            // of 300 becomes 255 and -5 becomes 0. If MinimumValue exceeds MaximumValue, the outer
            // Max returns MinimumValue.
            return Math.Max(channelSlider.MinimumValue, Math.Min(channelSlider.MaximumValue, baseValue));
        }

        /// <summary>
        /// Updates the colour when the value of the current channel changes.
        /// </summary>
        /// <param name="s">
        /// A <see cref="DependencyObject"/> reference to the colour channel slider.
        /// </param>
        /// <param name="oldValue">
        /// The old channel value.
        /// </param>
        /// <param name="newValue">
        /// The new channel value.
        /// </param>
        private static void OnChannelValueChanged(DependencyObject s, int oldValue, int newValue)
        {
            RsColourChannelSlider channelSlider = (RsColourChannelSlider)s;
            // Value changes made by UpdateValue, while the flag is set, must not rebuild the
            // colour or raise SelectedColourChanged.
            if (channelSlider.IsPerformingUpdate())
            {
                return;
            }

            channelSlider.BeginUpdate();
            // The old colour is captured before UpdateColour replaces it, so the event can report
            // both the old and the new colour.
            Color old = channelSlider.SelectedColour;
            channelSlider.UpdateColour();
            channelSlider.UpdateBrush();

            // The event reports Slider only while dragging. Every other change, including a
            // programmatic one, is reported as coming from TextBox.
            ColourChannelSliderPart part =
                channelSlider.IsDragging ? ColourChannelSliderPart.Slider : ColourChannelSliderPart.TextBox;
            _selectedColourChangedEvent.Raise(
                channelSlider,
                new ColourChannelSliderSelectedColourChangedEventArgs(
                    channelSlider, old, channelSlider.SelectedColour, part));
            // The flag is cleared only after the event is raised. If a handler sets SelectedColour
            // during the event, UpdateColourInternal returns early instead of rewriting the
            // channel value.
            channelSlider.FinishUpdate();
        }

        /// <summary>
        /// Updates the ui when a drag has been finished.
        /// </summary>
        /// <param name="s">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnDragCompletedEvent(object s, RoutedEventArgs e)
        {
            // Clears the dragging state before DragFinished is raised, so handlers see IsDragging
            // as false.
            IsDragging = false;
            _dragFinishedEvent.Raise(this, new ColourChannelSliderDragFinishedEventArgs(this));
        }

        /// <summary>
        /// Updates the ui when a drag has been started.
        /// </summary>
        /// <param name="s">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnDragStartedEvent(object s, RoutedEventArgs e)
        {
            // Sets the dragging state before DragStarted is raised, so value changes from here on
            // are reported as coming from the slider.
            IsDragging = true;
            _dragStartedEvent.Raise(this, new ColourChannelSliderDragStartedEventArgs(this));
        }

        /// <summary>
        /// Handles the key presses that occur within the text box. The return key is allowed to
        /// force a update of the binding source.
        /// </summary>
        /// <param name="s">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnTextBoxPreviewKeyDownEvent(object s, KeyEventArgs e)
        {
            // Pressing Return pushes the typed text to the binding source at once, without waiting
            // for the binding's normal update trigger. The key is not marked handled, so the
            // TextBox still receives it.
            if (e.Key == Key.Return)
            {
                BindingExpression expression = BindingOperations.GetBindingExpression(_textBox, TextBox.TextProperty);
                if (expression != null)
                {
                    expression.UpdateSource();
                }
            }
        }

        private void Slider_OnMouseLeftButtonDownEvent(object s, MouseButtonEventArgs e)
        {
            // If capture fails, no drag begins and the event is left unhandled, so the Slider's
            // default behaviour applies.
            if (!_slider.CaptureMouse())
            {
                return;
            }

            IsDragging = true;
            var point = e.GetPosition(_slider);
            // IsDragging is already true at this point, so this first value change is reported as
            // coming from the slider.
            UpdateValueOnDrag(point.X);
            _dragStartedEvent.Raise(this, new ColourChannelSliderDragStartedEventArgs(this));
            e.Handled = true;
        }

        private void Slider_OnMouseLeftButtonUpEvent(object s, MouseButtonEventArgs e)
        {
            // Capture is released whether or not a drag was in progress. The button-up is always
            // marked handled.
            if (_slider.IsMouseCaptured)
            {
                _slider.ReleaseMouseCapture();
            }

            if (IsDragging)
            {
                var point = e.GetPosition(_slider);
                // The final position is applied before IsDragging is cleared, so the last change
                // is still reported as coming from the slider.
                UpdateValueOnDrag(point.X);
                IsDragging = false;
                _dragFinishedEvent.Raise(this, new ColourChannelSliderDragFinishedEventArgs(this));
            }

            e.Handled = true;
        }

        private void Slider_OnMouseMoveEvent(object s, MouseEventArgs e)
        {
            // Moves only count while the left button is down, the slider holds capture and a drag
            // is active. Moves without a prior successful button-down are ignored.
            if (e.LeftButton == MouseButtonState.Pressed && _slider.IsMouseCaptured && IsDragging)
            {
                var point = e.GetPosition(_slider);
                UpdateValueOnDrag(point.X);
            }
        }

        private void UpdateValueOnDrag(double offset)
        {
            double actualWidth = _slider.ActualWidth;
            double mappedWidth = _slider.Maximum - _slider.Minimum;

            // Maps the pixel offset onto the range width. For example, on a slider 200 wide with a
            // range of 0..255, an offset of 50 gives 63.75, which rounds to 64. Offsets past
            // either edge, which capture allows, are clamped by coercion: an offset of 250 gives
            // 319, which becomes 255.
            ChannelValue = (int)Math.Round(
                _slider.Minimum + ((offset / actualWidth) * mappedWidth), MidpointRounding.AwayFromZero);
        }
        #endregion // Methods
    }
} // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
