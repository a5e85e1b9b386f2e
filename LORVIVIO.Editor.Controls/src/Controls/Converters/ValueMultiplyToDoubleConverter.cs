using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Multiplies all of the supplied values together and returns the absolute result
    /// converted to the target type.
    /// </summary>
    public class ValueMultiplyToDoubleConverter : MarkupExtension, IMultiValueConverter
    {
        #region MarkupExtension Overrides
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion // MarkupExtension Overrides

        #region IMultiValueConverter Implementation
        /// <summary>
        /// Multiplies every value and drops the sign, so {2, -3, 4} gives 24. An empty values array
        /// makes First throw.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double first = ToDoubleOrOne(values.First());
            foreach (double value in values.Skip(1).Select(x => ToDoubleOrOne(x)))
            {
                first *= value;
            }

            first = Math.Abs(first);
            // ChangeType needs a target the double can convert to, such as double or int; an int
            // target rounds the product, so 6.5 becomes 6.
            return System.Convert.ChangeType(first, targetType);
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion // IMultiValueConverter Implementation

        #region Private Static Methods
        /// <summary>
        /// Converts the specified value to a double, using 1 if it cannot be converted.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted value or 1.</returns>
        private static double ToDoubleOrOne(object value)
        {
            // A value that fails to convert counts as 1, which leaves the product unchanged;
            // DependencyProperty.UnsetValue lands here. A null converts to 0 without failing and
            // so zeroes the whole product.
            try
            {
                return System.Convert.ToDouble(value);
            }
            catch
            {
                return 1.0;
            }
        }
        #endregion // Private Static Methods
    }
}
