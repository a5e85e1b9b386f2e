using System;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Represents a converter that ensures that double value falls between a specific upper
    /// and lower limit.
    /// </summary>
    public class DoubleClampConverter : ValueConverter<double, double>
    {
        #region Properties
        /// <summary>
        /// Gets or sets the upper limit.
        /// </summary>
        public double MaxValue { get; set; } = Double.MaxValue;

        /// <summary>
        /// Gets or sets the lower limit.
        /// </summary>
        public double MinValue { get; set; } = Double.MinValue;
        #endregion // Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target
        /// type.
        /// </summary>
        /// <param name="value">The value to be converter.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        protected override double Convert(double value, object param, CultureInfo culture)
        {
            // The lower limit is checked first, so if MinValue exceeds MaxValue a low value still
            // gets MinValue. With the defaults only infinities are clamped, and NaN fails both
            // comparisons and passes through unchanged.
            if (value < MinValue)
            {
                return MinValue;
            }
            else if (value > MaxValue)
            {
                return MaxValue;
            }

            return value;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Converters.DoubleClampConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
