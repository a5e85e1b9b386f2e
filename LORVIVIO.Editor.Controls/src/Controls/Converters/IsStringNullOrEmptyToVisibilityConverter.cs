namespace LORVIVIO.Editor.Controls.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Converts between a non-empty string value to a visibility one.
    /// </summary>
    public class IsStringNullOrEmptyToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Gets or sets the value when the string is null or empty.
        /// </summary>
        public Visibility WhenNullOrEmpty { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Gets or sets the value when the string is non empty.
        /// </summary>
        public Visibility WhenHasValue { get; set; }

        /// <summary>
        /// When implemented in a derived class, returns an object that is the value of this
        /// markup extension.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider to use for extended services.
        /// </param>
        /// <returns>
        /// An object that is the value of the markup extension.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The converter returns itself, so it can be created inline in markup without a
            // resource declaration.
            return this;
        }

        /// <summary>
        /// Returns a specified visibility value depending on whether the specified string is null or empty.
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
        /// The value that is to be passed into the data binding.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast directly to string, so a value of any other type throws. A null
            // value counts as empty. WhenHasValue defaults to Visible, the first value of
            // Visibility.
            return string.IsNullOrEmpty((string)value) ? WhenNullOrEmpty : WhenHasValue;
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
            // This converter only works one way; a two-way binding that writes back throws.
            throw new System.NotSupportedException();
        }
    }
}
