namespace LORVIVIO.Editor.Controls.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Converts from a generic type into a boolean value that indicates whether that type is
    /// assignable to a specified type.
    /// </summary>
    public class IsTypeConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the type to test against.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Converts the specified value to a boolean value which represents whether the
        /// value's type is assignable to the type to test against.
        /// </summary>
        /// <param name="value">
        /// The value produced by the binding source.
        /// </param>
        /// <param name="targetType">
        /// The type of the binding target property.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A value that indicates whether the value's type is assignable to the type to test
        /// against.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes a null type, and IsAssignableFrom returns false for it, so null
            // gives false. The Type property must be set before the first conversion, or this
            // throws.
            return this.Type.IsAssignableFrom(value?.GetType());
        }

        /// <summary>
        /// This operation is not supported.
        /// </summary>
        /// <param name="value">
        /// The value that is produced by the binding target.
        /// </param>
        /// <param name="targetType">
        /// The type to convert to.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A converted value.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter is one-way only.
            throw new System.NotSupportedException();
        }
    }
}
