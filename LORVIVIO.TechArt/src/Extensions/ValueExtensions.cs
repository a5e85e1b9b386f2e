using System;
using System.Collections.Generic;
using System.Globalization;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Text forms of simple values for data files, and list filling.
    /// </summary>
    public static class ValueExtensions
    {
        /// <summary>
        /// The shortest text that parses back to the same float, in the invariant culture
        /// ("0.1", "-2.5E-07").
        /// </summary>
        public static String ToParseableString(this Single value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "true" or "false".
        /// </summary>
        public static String ToLowerString(this Boolean value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Sets every element of the list to the value.
        /// </summary>
        public static void Populate<T>(this IList<T> list, T value)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                list[i] = value;
            }
        }
    }
}
