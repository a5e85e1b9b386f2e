namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// A styled implementation of a <see cref="TextBox"/> specifically for entering and displaying
    /// hexadecimal colour values.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506", Justification = "Complexity will be slightly raised due to the modding of the text453")]
    public class RsColourHexTextBox : ColourSelectorControlBase
    {
        #region Constants
        /// <summary>
        /// The number of characters to use when formatting the alpha channel.
        /// </summary>
        private const int AlphaByteLength = 2;

        /// <summary>
        /// The number of characters to use when formatting greyscale colour values.
        /// </summary>
        private const int GreyscaleByteLength = 2;

        /// <summary>
        /// The number of characters to use when formatting RGB colour values.
        /// </summary>
        private const int RgbByteLength = 6;
        #endregion

        #region Fields
        /// <summary>
        /// Identifies the <see cref="IsGreyscale"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsGreyscaleProperty;

        /// <summary>
        /// Identifies the <see cref="MaxLength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty;

        /// <summary>
        /// Identifies the <see cref="SelectedColourChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedColourChangedEvent;

        /// <summary>
        /// Identifies the <see cref="ShowAlpha"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAlphaProperty;

        /// <summary>
        /// Identifies the <see cref="WatermarkBackground"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkBackgroundProperty;

        /// <summary>
        /// Identifies the <see cref="WatermarkForeground"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkForegroundProperty;

        /// <summary>
        /// The private field used for the <see cref="IsGreyscale"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsColourHexTextBox, bool> _isGreyscale;

        /// <summary>
        /// The private field used for the <see cref="MaxLength"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsColourHexTextBox, int> _maxLength;

        /// <summary>
        /// The private field used for the <see cref="SelectedColourChanged"/> routed event.
        /// </summary>
        private static readonly RoutedEvent<RsColourHexTextBox, ColourHexTextBoxColourChangedEventArgs> _selectedColourChangedEvent;

        /// <summary>
        /// The private field used for the <see cref="ShowAlpha"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsColourHexTextBox, bool> _showAlpha;

        /// <summary>
        /// The private field used for the <see cref="WatermarkBackground"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsColourHexTextBox, Brush> _watermarkBackground;

        /// <summary>
        /// The private field used for the <see cref="WatermarkForeground"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsColourHexTextBox, Brush> _watermarkForeground;

        /// <summary>
        /// The text box that represents the part of this control that the user enters the colour.
        /// </summary>
        private TextBox _hexTextBox;

        /// <summary>
        /// The text box that is used to display the watermark.
        /// </summary>
        private TextBox _hexWatermark;

        /// <summary>
        /// A value indicating whether the colour of this control is currently being updated.
        /// </summary>
        private bool _performingUpdate;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsColourHexTextBox"/> class.
        /// </summary>
        static RsColourHexTextBox()
        {
            RoutedEventExtensions.InitialiseBubbleEvent<RsColourHexTextBox, ColourHexTextBoxColourChangedEventArgs>(
                ref _selectedColourChangedEvent,
                "SelectedColourChanged");
            SelectedColourChangedEvent = _selectedColourChangedEvent.Event;

            DependencyPropertyInitialiseExtensions.Initialise<RsColourHexTextBox, bool>(
                ref _showAlpha,
                "ShowAlpha",
                true,
                OnShowAlphaChanged);
            ShowAlphaProperty = _showAlpha.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsColourHexTextBox, bool>(
                ref _isGreyscale,
                "IsGreyscale",
                false,
                OnIsGreyscaleChanged);
            IsGreyscaleProperty = _isGreyscale.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsColourHexTextBox, int>(
                ref _maxLength,
                "MaxLength",
                8,
                PropertyOptions.ReadOnly);
            MaxLengthProperty = _maxLength.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsColourHexTextBox, Brush>(
                ref _watermarkBackground,
                "WatermarkBackground");
            WatermarkBackgroundProperty = _watermarkBackground.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsColourHexTextBox, Brush>(
                ref _watermarkForeground,
                "WatermarkForeground");
            WatermarkForegroundProperty = _watermarkForeground.Property;

            DefaultStyleKeyProperty.OverrideDefaultValue<RsColourHexTextBox>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsColourHexTextBox"/> class.
        /// </summary>
        public RsColourHexTextBox()
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the selected colour associated with this control has changed.
        /// </summary>
        public event UIEventHandler<RsColourHexTextBox, ColourHexTextBoxColourChangedEventArgs> SelectedColourChanged
        {
            add { _selectedColourChangedEvent.Add(this, value); }
            remove { _selectedColourChangedEvent.Remove(this, value); }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the control should only display the alpha
        /// channel and the RGB channels should all contain the same value.
        /// </summary>
        public bool IsGreyscale
        {
            get { return _isGreyscale.GetValue(this); }
            set { _isGreyscale.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the maximum length the text box is currently allowed to have for the selected colour.
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength.GetValue(this); }
            private set { _maxLength.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the alpha channel should be included in the colour
        /// value.
        /// </summary>
        public bool ShowAlpha
        {
            get { return _showAlpha.GetValue(this); }
            set { _showAlpha.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when drawing the background of the watermark.
        /// </summary>
        public Brush WatermarkBackground
        {
            get { return _watermarkBackground.GetValue(this); }
            set { _watermarkBackground.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use when drawing the foreground of the watermark.
        /// </summary>
        public Brush WatermarkForeground
        {
              get { return _watermarkForeground.GetValue(this); }
              set { _watermarkForeground.SetValue(this, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called before the <see cref="FrameworkElement.ApplyTemplate()" /> method
        /// is called on the object.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Detach from the previous template part first. Otherwise re-applying a template would
            // leave the old text box still calling OnHexTextChanged.
            if (this._hexTextBox != null)
            {
                this._hexTextBox.TextChanged -= new TextChangedEventHandler(this.OnHexTextChanged);
            }

            base.OnApplyTemplate();
            // Both parts are optional. If either is missing, the matching field stays null and the
            // code below skips it.
            this._hexWatermark = this.GetTemplateChild("PART_HexWatermark") as TextBox;
            this._hexTextBox = this.GetTemplateChild("PART_HexComponent") as TextBox;
            if (this._hexTextBox != null)
            {
                this._hexTextBox.TextChanged += new TextChangedEventHandler(this.OnHexTextChanged);
            }

            // MaxLength must be current before UpdateHex, because UpdateHex uses it as the
            // substring length for the formatted colour.
            this.UpdateMaxLength();
            this.UpdateHex();
        }
        #endregion

        /// <summary>
        /// Called before the <see cref="UIElement.GotKeyboardFocus" /> event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data for the <see cref="Keyboard.KeyboardFocusChangedEvent" /> event.
        /// </param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (this._hexTextBox != null && e.NewFocus == this)
            {
                // Focus landing on the control is handed to the inner text box, so the user can
                // type straight away.
                this._hexTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
            else
            {
                base.OnGotKeyboardFocus(e);
            }
        }

        /// <summary>
        /// When overridden in a derived class, called after the selected colour has been changed
        /// and all the validations has been done.
        /// </summary>
        /// <param name="oldValue">
        /// The value before the colour got changed.
        /// </param>
        /// <param name="newValue">
        /// The value the colour has been changed to.
        /// </param>
        protected override void OnSelectedColourChanged(Color oldValue, Color newValue)
        {
            // Every colour change, including one caused by typing, is written back to the text.
            // UpdateHex keeps a partial entry that already pads to the same value.
            this.UpdateHex();
        }

        /// <summary>
        /// Called after the <see cref="IsGreyscale"/> property has changed.
        /// </summary>
        /// <param name="s">The object of which the property belongs to.</param>
        /// <param name="oldValue">A bool.</param>
        /// <param name="newvalue">A bool.</param>
        private static void OnIsGreyscaleChanged(DependencyObject s, bool oldValue, bool newvalue)
        {
            RsColourHexTextBox owner = (RsColourHexTextBox)s;
            // Changing greyscale mode changes the digit count, so the length is recomputed before
            // the text is reformatted.
            owner.UpdateMaxLength();
            owner.UpdateHex();
        }

        /// <summary>
        /// Called after the <see cref="ShowAlpha" /> property has changed.
        /// </summary>
        /// <param name="s">The object of which the property belongs to.</param>
        /// <param name="oldValue">A bool.</param>
        /// <param name="newValue">A bool.</param>
        private static void OnShowAlphaChanged(DependencyObject s, bool oldValue, bool newValue)
        {
            RsColourHexTextBox owner = (RsColourHexTextBox)s;
            // Showing or hiding alpha adds or removes two digits. MaxLength is updated first, as
            // UpdateHex depends on it.
            owner.UpdateMaxLength();
            owner.UpdateHex();
        }

        /// <summary>
        /// Called after the hexadecimal value within the text box has changed.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// The event data as applied to the event handler.
        /// </param>
        private void OnHexTextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateColour();
        }

        /// <summary>
        /// Updates the colour based on what has been entered inside of the text box.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity due to the specific formating requirements")]
        private void UpdateColour()
        {
            // The caret and selection are captured before filtering, so they can be put back if
            // the text is rewritten.
            int caretIndex = this._hexTextBox.CaretIndex;
            int selectionStart = this._hexTextBox.SelectionStart;
            int selectionLength = this._hexTextBox.SelectionLength;
            // Uppercasing lets lowercase a to f pass the A to F range check below. Any other
            // character is dropped, so "#ff 00" becomes "FF00".
            string text = this._hexTextBox.Text.ToUpper();
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(text.Length);
            foreach (char character in text)
            {
                int value = (int)character;
                if (value >= 65 && value <= 70) // Check A to F
                {
                    buffer.Append(character);
                }

                if (value >= 48 && value <= 57) // Check 0 to 9
                {
                    buffer.Append(character);
                }
            }

            text = buffer.ToString();
            if (!string.Equals(this._hexTextBox.Text, text))
            {
                // Assigning Text raises TextChanged again. That nested call sees already filtered
                // text, so it does not rewrite it, and it goes on to parse and apply the colour.
                // When this outer call continues, it finds the colour unchanged and raises no
                // second event.
                this._hexTextBox.Text = text;
                this._hexTextBox.CaretIndex = Math.Max(caretIndex, text.Length);
                this._hexTextBox.SelectionStart = selectionStart;
                this._hexTextBox.SelectionLength = selectionLength;
            }

            // Short input is padded with trailing zeros up to MaxLength. For example, "F" with six
            // digits becomes "F00000" and empty text becomes "000000". This means a partial entry
            // always parses.
            string hexComponent = this._hexTextBox.Text.PadRight(this.MaxLength, '0');
            if (this._hexWatermark != null)
            {
                this._hexWatermark.Text = hexComponent;
            }

            // While a colour is being pushed and its event raised, a text change that re-enters
            // here only refreshes the watermark. It does not parse and set the colour a second
            // time.
            if (this._performingUpdate)
            {
                return;
            }

            uint selected;
            // Filtering leaves only hex digits and at most eight of them by default, which fits in
            // a uint. Returning here leaves the colour untouched.
            if (!uint.TryParse(hexComponent, NumberStyles.HexNumber, null, out selected))
            {
                return;
            }

            Color newColour;
            if (this.IsGreyscale)
            {
                if (this.ShowAlpha)
                {
                    // With greyscale and alpha, the text has four digits, alpha first. For
                    // example, "80FF" gives alpha 0x80 and grey 0xFF on all three channels.
                    byte alpha = (byte)((selected & 0x0000FF00) >> 8);
                    byte grey = (byte)(selected & 0x000000FF);
                    newColour = Color.FromArgb(alpha, grey, grey, grey);
                }
                else
                {
                    // With greyscale only, the text has two digits. The existing alpha is carried
                    // over from the current colour.
                    byte alpha = this.SelectedColour.A;
                    byte grey = (byte)(selected & 0x000000FF);
                    newColour = Color.FromArgb(alpha, grey, grey, grey);
                }
            }
            else
            {
                if (this.ShowAlpha)
                {
                    // With full colour and alpha, the text is AARRGGBB. For example, "80FF0000" is
                    // half-transparent red.
                    byte alpha = (byte)((selected & 0xFF000000) >> 24);
                    byte red = (byte)((selected & 0x00FF0000) >> 16);
                    byte green = (byte)((selected & 0x0000FF00) >> 8);
                    byte blue = (byte)(selected & 0x000000FF);
                    newColour = Color.FromArgb(alpha, red, green, blue);
                }
                else
                {
                    // When alpha is hidden, the text holds only RRGGBB, so the existing alpha is
                    // carried over instead of being reset.
                    byte alpha = this.SelectedColour.A;
                    byte red = (byte)((selected & 0x00FF0000) >> 16);
                    byte green = (byte)((selected & 0x0000FF00) >> 8);
                    byte blue = (byte)(selected & 0x000000FF);
                    newColour = Color.FromArgb(alpha, red, green, blue);
                }
            }

            Color current = this.SelectedColour;
            // The event is raised only on a real change, so padding or retyping the same value
            // stays silent.
            if (!newColour.Equals(current))
            {
                // The flag stays set while the colour changes and listeners run. Text written back
                // during that time is not parsed again as new input.
                this._performingUpdate = true;
                // SetSelectedColourValue keeps any binding on SelectedColour, and coercion may
                // still adjust the value. The event reports the uncoerced newColour.
                this.SetSelectedColourValue(newColour);
                _selectedColourChangedEvent.Raise(this, new ColourHexTextBoxColourChangedEventArgs(this, current, newColour));
                this._performingUpdate = false;
            }
        }

        /// <summary>
        /// Updates the hexadecimal value displayed inside of this controls text box.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity due to the specific formating requirements")]
        private void UpdateHex()
        {
            if (this._hexTextBox != null)
            {
                // The handler is detached while the text is written, so formatting the colour is
                // not parsed back as user input.
                this._hexTextBox.TextChanged -= new TextChangedEventHandler(this.OnHexTextChanged);
                // Color.ToString gives "#AARRGGBB". Starting at 1 takes alpha onward, and starting
                // at 3 skips it. With greyscale, the length of 4 or 2 stops after the red digits,
                // which equal green and blue.
                int channelStart = this.ShowAlpha ? 1 : 3;
                int channelLength = this.MaxLength;
                string hex = this.SelectedColour.ToString().Substring(channelStart, channelLength);

                // The comparison pads the current text and ignores case. A partial entry like "F"
                // for F00000, or lowercase input, is left as typed instead of being replaced under
                // the caret.
                if (!string.Equals(this._hexTextBox.Text.PadRight(this.MaxLength, '0'), hex, StringComparison.OrdinalIgnoreCase))
                {
                    this._hexTextBox.Text = hex;

                    if (this._hexWatermark != null)
                    {
                        this._hexWatermark.Text = hex.PadRight(this.MaxLength, '0');
                    }
                }

                // The handler is reattached on every path, so it stays attached exactly once after
                // each update.
                this._hexTextBox.TextChanged += new TextChangedEventHandler(this.OnHexTextChanged);
            }
        }

        /// <summary>
        /// Updates the maximum length that the text box can which represents the length required
        /// by the current colour component that is being represented.
        /// </summary>
        private void UpdateMaxLength()
        {
            // The digit count is 2 for greyscale or 6 for RGB, plus 2 with alpha. That gives 2, 4,
            // 6 or 8, with 8 matching the registered default.
            int maxLength = this.IsGreyscale ? GreyscaleByteLength : RgbByteLength;
            maxLength += this.ShowAlpha ? AlphaByteLength : 0;
            this.MaxLength = maxLength;
        }
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives.RsColourHexTextBox {Finished}
}
