using System;
using System.Globalization;
using System.Windows;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a numeric up-down control that allows the user to pick a <c>Nullable</c> value,
    /// and represent that value using a string.
    /// </summary>
    /// <typeparam name="T">
    /// The type of numeric value this numeric up-down control represents. This must be a value
    /// type.
    /// </typeparam>
    public abstract class RsNullableSpinnerBase<T> : RsSpinnerBase<T?, T>
        where T : struct, IFormattable, IConvertible, IComparable<T>, IEquatable<T>
	{
		#region Dependency Properties
		/// <summary>
		/// Identifies the <see cref="ShowWatermark"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowWatermarkProperty;

		/// <summary>
		/// Identifies the <see cref="Watermark"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WatermarkProperty;

		/// <summary>
		/// Identifies the <see cref="WatermarkTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WatermarkTemplateProperty;
		#endregion Dependency Properties

		#region Constructors
		/// <summary>
		/// Initializes static members of the <see cref="RsNullableSpinnerBase{T}"/> class.
		/// </summary>
		static RsNullableSpinnerBase()
		{
			// AddOwner reuses the text box's property identity and default metadata instead of
			// registering new properties.
			ShowWatermarkProperty =
	            RsWatermarkTextBox.ShowWatermarkProperty.AddOwner(typeof(RsNullableSpinnerBase<T>));

            WatermarkProperty =
                RsWatermarkTextBox.WatermarkProperty.AddOwner(typeof(RsNullableSpinnerBase<T>));

            WatermarkTemplateProperty =
                RsWatermarkTextBox.WatermarkTemplateProperty.AddOwner(typeof(RsNullableSpinnerBase<T>));
        }
        #endregion Constructors

		#region Properties
		/// <summary>
		/// Gets or sets a value indicating whether the correct watermark should show if it exists.
		/// </summary>
		public bool ShowWatermark
		{
			get { return (bool)GetValue(ShowWatermarkProperty); }
			set { SetValue(ShowWatermarkProperty, value); }
		}

		/// <summary>
		/// Gets or sets the watermark elements placed on top of the text box when the text box is
		/// empty.
		/// </summary>
		public object Watermark
		{
			get { return GetValue(WatermarkProperty); }
			set { SetValue(WatermarkProperty, value); }
		}

		/// <summary>
		/// Gets or sets the data template to use when displaying the watermark contents that are
		/// not a string.
		/// </summary>
		public DataTemplate WatermarkTemplate
		{
			get { return (DataTemplate)GetValue(WatermarkTemplateProperty); }
			set { SetValue(WatermarkTemplateProperty, value); }
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// When overridden in a derived class, checks whether the old value can be decremented.
		/// </summary>
		/// <param name="value">
		/// The value to check.
		/// </param>
		/// <returns>
		/// True if the old value can be decremented.
		/// </returns>
		protected sealed override bool CanDecrement(object value)
        {
            // An empty value can always be spun unless the control is read-only, whatever the base
            // class decides for non-null values.
            if (Value.Equals(null) && IsReadOnly == false)
            {
                return true;
            }

            return base.CanDecrement(value);
        }

		/// <summary>
		/// When overridden in a derived class, checks whether the old value can be incremented.
		/// </summary>
		/// <param name="value">
		/// The value to check.
		/// </param>
		/// <returns>
		/// True if the old value can be incremented.
		/// </returns>
		protected sealed override bool CanIncrement(object value)
        {
            if (Value.Equals(null) && IsReadOnly == false)
            {
                return true;
            }

            return base.CanIncrement(value);
        }

		/// <summary>
		/// When overridden in a derived class, converts the specified range value to the value
		/// type of this up-down control.
		/// </summary>
		/// <param name="range">
		/// The range to convert.
		/// </param>
		/// <returns>
		/// The converted range value.
		/// </returns>
		protected sealed override T? ConvertRangeToValue(T range)
        {
            return range;
        }

		/// <summary>
		/// When overridden in a derived class, converts the specified value to a string.
		/// </summary>
		/// <param name="value">
		/// The value to convert.
		/// </param>
		/// <returns>
		/// The converted value.
		/// </returns>
		protected sealed override string ConvertValueToString(T? value)
        {
            // An empty value gives null text, leaving the text box empty.
            if (value == null)
            {
                return null;
            }

            return ConvertNonNullValueToString((T)value, TextFormat);
        }

        /// <summary>
        /// Called when the value for this control should be converted to a valid string.
        /// </summary>
        /// <param name="value">
        /// The value to convert to a string.
        /// </param>
        /// <param name="textFormat">
        /// The text format string that has been set for this control.
        /// </param>
        /// <returns>
        /// The string to display for object when it has a value.
        /// </returns>
        protected virtual string ConvertNonNullValueToString(T value, string textFormat)
        {
            // The invariant culture makes the text independent of the user's locale.
            return value.ToString(TextFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// When overridden in a derived class, decrements the specified old value.
        /// </summary>
        /// <param name="value">
        /// The value to decrement.
        /// </param>
        protected sealed override void Decrement(object value)
        {
            // The reason is set before Value changes, so anything reacting to the change sees a
            // button press.
            _valueChangeReason = SpinnerValueChangedReason.Button;
            if (Value.Equals(null))
            {
                // Spinning down from empty starts at default(T), raised to Minimum if that is
                // higher. Example: Minimum 5 gives 5.
                T defVal = default(T);
                if (defVal.CompareTo(Minimum) < 0)
                {
                    defVal = Minimum;
                }

                Value = defVal;
            }
            else
            {
                // The arithmetic is done in decimal. If the result does not fit T, the conversion
                // throws and the value falls back to the type minimum, e.g. a byte at 0 stepped
                // down.
                decimal d = GetDecrementedValue((T?)Value, Step);
                try
                {
                    Value = (T)Convert.ChangeType(d, typeof(T));
                }
                catch (OverflowException)
                {
                    Value = GetTypeMinValue();
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, increments the specified old value.
        /// </summary>
        /// <param name="value">
        /// The value to increment.
        /// </param>
        protected sealed override void Increment(object value)
        {
            _valueChangeReason = SpinnerValueChangedReason.Button;
            if (Value.Equals(null))
            {
                // Spinning up from empty starts at default(T), lowered to Maximum if that is
                // lower.
                T defVal = default(T);
                if (defVal.CompareTo(Maximum) > 0)
                {
                    defVal = Maximum;
                }

                Value = defVal;
            }
            else
            {
                decimal d = GetIncrementedValue((T?)Value, Step);
                try
                {
                    Value = (T)Convert.ChangeType(d, typeof(T));
                }
                catch (OverflowException)
                {
                    // A result too large for T falls back to the type maximum.
                    Value = GetTypeMaxValue();
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, determines whether the specified value is greater
        /// than the specified range.
        /// </summary>
        /// <param name="value">
        /// The value to test.
        /// </param>
        /// <param name="range">
        /// The range to test the value with.
        /// </param>
        /// <returns>
        /// True if the specified value is greater than the specified range; otherwise false.
        /// </returns>
        protected sealed override bool IsGreaterThan(T? value, T range)
        {
            // An empty value is never out of range, so the range checks always accept it.
            if (value == null)
            {
                return false;
            }

            return ((T)value).CompareTo(range) > 0;
        }

        /// <summary>
        /// When overridden in a derived class, determines whether the specified value is less than
        /// the specified range.
        /// </summary>
        /// <param name="value">
        /// The value to test.
        /// </param>
        /// <param name="range">
        /// The range to test the value with.
        /// </param>
        /// <returns>
        /// True if the specified value is less than the specified ranges; otherwise false.
        /// </returns>
        protected sealed override bool IsLessThan(T? value, T range)
        {
            if (value == null)
            {
                return false;
            }

            return ((T)value).CompareTo(range) < 0;
        }

        /// <summary>
        /// Called when the text of the text box has been changed and the value hasn't been
        /// notified of the change yet.
        /// </summary>
        protected sealed override void UpdateValueOnTextChange()
        {
            // The pending flag is cleared first so this text is not handled again.
            _delayedTextChanges = false;
            // The old value is kept for the change event, because Value is overwritten below.
            T? cachedValue = Value;

            // Check whether the text box is empty and set the value to null if this is the case.
            if (string.IsNullOrEmpty(_textBox.Text))
            {
                // The flag is raised only around the assignment, so the control's own value-change
                // handling skips a change that came from the text.
                _dontResponsedToValueChange = true;
                Value = null;
                _dontResponsedToValueChange = false;

                Text = _textBox.Text;
                ManualValidation.HideManualValidationAdorner(this);
                FireValueChangedEvent(cachedValue, (T?)null);
            }
            else
            {
                try
                {
                    T? val = ConvertStringToValue(_textBox.Text);

                    // If the value is greater than the maximum value or less than the minimum
                    // value, show a validation error instead of setting it.
                    if (IsGreaterThan(val, Maximum) || IsLessThan(val, Minimum))
                    {
                        // The message shows Minimum, Maximum and the current value. An empty
                        // current value formats as an empty string.
                        string err = StringTable.SpinnerRangeErrMsg.FormatInvariant(
                            Minimum.ToString(CultureInfo.InvariantCulture), Maximum.ToString(CultureInfo.InvariantCulture), Value.ToString());
                        ManualValidation.ShowManualValidationAdorner(this, err);
                    }
                    else
                    {
                        _dontResponsedToValueChange = true;
                        Value = val;
                        _dontResponsedToValueChange = false;
                        Text = _textBox.Text;
                        ManualValidation.HideManualValidationAdorner(this);
                        FireValueChangedEvent(cachedValue, val);
                    }
                }
                catch (Exception)
                {
                    string err = ValueConversionErrorMessage.FormatInvariant(_textBox.Text, Value.ToString());
                    ManualValidation.ShowManualValidationAdorner(this, err);
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, converts the specified string to the value type of
        /// this up-down control.
        /// </summary>
        /// <param name="text">
        /// The string to convert.
        /// </param>
        /// <returns>
        /// The converted string.
        /// </returns>
        protected override T? ConvertStringToValue(string text)
        {
            return (T?)Convert.ChangeType(_textBox.Text, typeof(T), CultureInfo.InvariantCulture);
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.Controls
