using System;
using System.Globalization;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// Extension methods for values that format themselves (numbers, dates).
    /// </summary>
    public static class FormattableExtensions
    {
        /// <summary>
        /// Formats the value with the invariant culture, as saved files and settings need.
        /// </summary>
        public static String ToStringInvariant<T>(this T value) where T : IFormattable
        {
            return value.ToString(null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// String.Format with the current UI culture, as text read from resources needs.
        /// </summary>
        public static String FormatCurrentUI(this String format, params object[] args)
        {
            return String.Format(CultureInfo.CurrentUICulture, format, args);
        }
    }
} // LORVIVIO.Base.Extensions namespace
