namespace LORVIVIO.Editor.Controls.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Converts from a string by replacing all upper case characters to have a space before it
    /// so strings are splitted by words such as 'CarouselFilterMode' =&gt; 'Carousel Filter
    /// Mode'.
    /// </summary>
    public class StringToPrettyStringConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// A regex object used by this converter to convert all upper case letter to
        /// new words.
        /// </summary>
        private static Regex UpperCaseSpacer = new Regex(@"([A-Z])");

        /// <summary>
        /// A regex object used by this converter to convert all snake case letter to
        /// new words.
        /// </summary>
        private static Regex UnderscoreReplacer = new Regex(@"_+([a-z])");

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
            return this;
        }

        /// <summary>
        /// Converts the specified value into a string split into separate words, removing the
        /// suffix given as the parameter.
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
        /// The value's string split into separate words.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must not be null, because ToString is called on it directly.
            string converted = value.ToString();
            string endCutoff = parameter?.ToString() ?? string.Empty;
            // An empty or missing parameter always matches, and nothing is removed. For example,
            // "CarouselFilterMode" with "Mode" becomes "CarouselFilter".
            if (converted.EndsWith(endCutoff))
            {
                converted = converted.Substring(0, converted.Length - endCutoff.Length);
            }

            // Every capital gets a leading space, including the first letter, so "CarouselFilter"
            // becomes " Carousel Filter" with a leading space. Runs of capitals split letter by
            // letter: "ID" becomes " I D".
            converted = UpperCaseSpacer.Replace(converted, " $1");
            // This runs after the spacing step, so the capitals it produces are not spaced again.
            // One or more underscores before a lowercase letter become a space and that letter in
            // upper case: "max_value" becomes "max Value". The leading word stays lowercase.
            converted = UnderscoreReplacer.Replace(converted, (Match m) =>
            {
                string match = m.ToString();
                match = match.Last().ToString().ToUpper();
                return " " + match;
            });
            return converted;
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
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
