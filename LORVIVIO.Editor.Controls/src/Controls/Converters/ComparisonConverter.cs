namespace LORVIVIO.Editor.Controls.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Represents the base class for all converters that compare a type against a target of the
    /// same type.
    /// </summary>
    /// <typeparam name="T">
    /// The type that is testing for equality.
    /// </typeparam>
    /// <typeparam name="U">
    /// The return type that is used when two values are equal or not equal.
    /// </typeparam>
    public abstract class ComparisonConverter<T, U> : MarkupExtension, IValueConverter
        where T : IEquatable<T>
    {
        /// <summary>
        /// Gets or sets the comparison target value that all input value are compared against.
        /// </summary>
        public T ComparisonTarget { get; set; }

        /// <summary>
        /// Gets or sets the value when two values are equal.
        /// </summary>
        public U WhenEqual { get; set; }

        /// <summary>
        /// Gets or sets the value when two values are not equal.
        /// </summary>
        public U WhenNotEqual { get; set; }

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
            // This returns the same instance, so the converter can be used inline in markup.
            return this;
        }

        /// <summary>
        /// Converts the specified value of type T to the value that is to be used in
        /// the data bound property. This converter does this by comparing the type against the
        /// compare to object and returning either the when equal of not equal object.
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
            // ChangeType turns the bound value into T first, so a string such as "3" still matches
            // an int target of 3. A null value cannot become a value type and throws, as does text
            // that cannot be parsed. When T is a reference type, ComparisonTarget must not be
            // null.
            return this.ComparisonTarget.Equals((T)System.Convert.ChangeType(value, typeof(T))) ? WhenEqual : WhenNotEqual;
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
            throw new System.NotSupportedException();
        }
    }
}
