namespace LORVIVIO.Editor.Controls.Converters
{
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Converts from multiple boolean values to a visibility one, the conversion is a logical and
    /// that uses the WhenTrue and WhenFalse properties set on this converter to define the return
    /// values.
    /// </summary>
    public class LogicalAndToVisibilityConverter : MultiValueConverter<bool, Visibility>
    {
        /// <summary>
        /// Gets or sets the value when at least one of the conditions return false.
        /// </summary>
        public Visibility WhenFalse { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Gets or sets the value when all conditions return true.
        /// </summary>
        public Visibility WhenTrue { get; set; }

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
        /// WhenTrue if all values are true; otherwise WhenFalse.
        /// </returns>
        protected override Visibility Convert(bool[] values, object param, CultureInfo culture)
        {
            // All returns true for an empty array, so a binding with no values gives WhenTrue.
            if (!values.All(a => a))
            {
                return WhenFalse;
            }

            // WhenTrue defaults to Visible, the first value of Visibility.
            return WhenTrue;
        }
    }
}
