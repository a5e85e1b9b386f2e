using System;
using System.Globalization;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Represents a one a multi-value converter that points component values (x,y) to a
    /// Point object.
    /// </summary>
    public class PointComponentsToPointConverter : MultiValueConverter<double, Point>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts source values to a value for the
        /// binding target. The data binding engine calls this method when it propagates the
        /// values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the 
        /// System.Windows.Data.MultiBinding produces. The value System.Windows.DependencyProperty.UnsetValue
        /// indicates that the source binding has no value to provide for conversion.
        /// </param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        protected override Point Convert(double[] values, object param, CultureInfo culture)
        {
            // The base class has already turned a null array, an unset source or a non-double
            // value into a default Point or an exception, so only the count is checked here.
            if (values.Length < 2)
            {
                throw new InvalidOperationException(
                    String.Format("Argument '{0}' was provided with < 2 doubles " +
                    "(values.Length == {1}, there must be at leaset two doubles to form " +
                    "the x & y components of the outputted Point.", "values", values?.Length));
            }

            // Only the first two values are read, as X then Y; any further values are ignored.
            return new Point(values[0], values[1]);
        }

        /// <summary>
        /// When overridden in a derived class, converts a binding target value to the
        /// source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An array of values that have been converted from the target value back to the source values.</returns>
        protected override object[] ConvertBack(Point value, object param, CultureInfo culture)
        {
            // Returns X and Y in the same order Convert reads them, so a two-source MultiBinding
            // round-trips.
            return new object[] { value.X, value.Y };
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Converters.PointComponentsToPointConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
