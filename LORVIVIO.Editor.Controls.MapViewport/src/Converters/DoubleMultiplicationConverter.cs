using System;

namespace LORVIVIO.Editor.Controls.MapViewport.Converters
{
    /// <summary>
    /// Multiplies a series of doubles together and returns the result
    /// </summary>
    public class DoubleMultiplicationConverter : Editor.Controls.Converters.MultiValueConverter<double, double>
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="values">The values to multiply together.</param>
        /// <param name="param">Parameter is not used.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        protected override double Convert(double[] values, object param, System.Globalization.CultureInfo culture)
        {
            // Starts at 1, so no values give 1 and a single value passes through unchanged; 2, 3
            // and 0.5 give 3.
            double result = 1;
            foreach (double value in values)
            {
                result *= value;
            }
            return result;
        }
    } // LORVIVIO.Editor.Controls.MapViewport.Converters.DoubleMultiplicationConverter
} // LORVIVIO.Editor.Controls.MapViewport.Converters
