namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Multiplies the double value by the multiplier value.
    /// </summary>
    public class DoubleMultiplierConverter : ValueConverter<double, double>
    {
        #region Properties
        /// <summary>
        /// Gets or sets the value that should be multiplied against any values that are to
        /// be converted.
        /// </summary>
        public double MultiplierValue { get; set; } = 1;
        #endregion // Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target
        /// type.
        /// </summary>
        /// <param name="value">The double value to convert.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        protected override double Convert(double value, object param, System.Globalization.CultureInfo culture)
        {
            // A zero multiplier returns 0 even for NaN or infinite input, where 0 * infinity would
            // give NaN.
            if (MultiplierValue == 0)
            {
                return 0;
            }

            return value * this.MultiplierValue;
        }

        /// <summary>
        /// When overridden in a derived class, converts a target value back to a source
        /// type.
        /// </summary>
        /// <param name="value">The double value to convert.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        protected override double ConvertBack(double value)
        {
            // A zero multiplier gives 0 rather than a division by zero, which for doubles yields
            // infinity or NaN.
            if (MultiplierValue == 0)
            {
                return 0;
            }

            // With a multiplier of 2.5, Convert turns 10 into 25 and this turns 25 back into 10.
            return value / this.MultiplierValue;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Converters.DoubleMultiplierConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
