namespace LORVIVIO.Editor.Controls.Converters
{
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Converts from multiple objects to a single one by returning the first non-null entry
    /// found in the values that are to be converted.
    /// </summary>
    public class FirstNonNullElementConverter : MultiValueConverter<object, object>
    {
        /// <summary>
        /// Converts the specified values' value to the type that is used by the binding target
        /// property.
        /// </summary>
        /// <param name="values">
        /// The array of values that are generated from the source binding.
        /// </param>
        /// <param name="param">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture information to use in this converter.
        /// </param>
        /// <returns>
        /// The first non-null value, or null if there is none.
        /// </returns>
        protected override object Convert(object[] values, object param, CultureInfo culture)
        {
            // The check is for null only, so an empty string or zero is returned as is. When every
            // value is null, or there are no values, null is returned.
            return values.FirstOrDefault(v => v != null);
        }
    }
}
