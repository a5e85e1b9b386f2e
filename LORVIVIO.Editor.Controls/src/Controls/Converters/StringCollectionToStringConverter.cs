using System;
using System.Collections.Generic;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a string enumeration to a string value by concatenating all the string
    /// values together.
    /// </summary>
    public class StringCollectionToStringConverter :
        ValueConverter<IEnumerable<String>, String>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target
        /// type.
        /// </summary>
        /// <param name="value">The sequence of strings to be converted.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        protected override String Convert(IEnumerable<String> value, Object param, CultureInfo culture)
        {
            if (value == null)
                return null;

            // Only a string parameter replaces the new-line separator, so {"a", "b"} with ", "
            // gives "a, b". Null items join as empty text, and an empty sequence gives an empty
            // string.
            String separator = Environment.NewLine;
            if (param != null && param is String)
            {
                separator = (String)param;
            }

            return String.Join(separator, value);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Converters.StringCollectionToStringConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
