using System;
using System.IO;
using System.Linq;
using System.Text;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// System.String extension methods.
    /// </summary>
    public static class StringExtensions
    {
        #region Extensions

        /// <summary>
        /// Whether the string holds value, compared as the comparison type says.
        /// </summary>
        public static bool Contains(this String str, String value, StringComparison comparisonType)
        {
            return str.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, found as the comparison type says, with newValue.
        /// </summary>
        public static String Replace(this String str, String oldValue, String newValue, StringComparison comparisonType)
        {
            if (String.IsNullOrEmpty(oldValue))
                throw new ArgumentException("The string to replace is empty.", "oldValue");

            StringBuilder result = new StringBuilder();
            int start = 0;
            int index;
            while ((index = str.IndexOf(oldValue, start, comparisonType)) >= 0)
            {
                result.Append(str, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return result.Append(str, start, str.Length - start).ToString();
        }

        /// <summary>
        /// String.Format with the invariant culture.
        /// </summary>
        public static String FormatInvariant(this String format, params object[] args)
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// String.Format with the current culture.
        /// </summary>
        public static String FormatCurrent(this String format, params object[] args)
        {
            return String.Format(System.Globalization.CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Splits at the separator, trimming each part; a null string gives no parts.
        /// </summary>
        /// <param name="removeEmptyEntries">True to drop parts that are empty after trimming.</param>
        public static String[] SafeSplit(this String str, char separator, bool removeEmptyEntries)
        {
            if (str == null)
                return new String[0];

            var parts = str.Split(separator).Select(part => part.Trim());
            if (removeEmptyEntries)
                parts = parts.Where(part => part.Length > 0);
            return parts.ToArray();
        }

        /// <summary>
        /// Whether the string holds value at the index (ordinal comparison); false when value runs
        /// past the end of the string.
        /// </summary>
        public static bool StartsWithAtIndex(this String str, String value, int index)
        {
            if (index < 0 || index + value.Length > str.Length)
                return false;

            return String.CompareOrdinal(str, index, value, 0, value.Length) == 0;
        }

        /// <summary>
        /// Count the number of occurences of the probe character within the string.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="probe"></param>
        /// <returns></returns>
        public static int CountCharacterOccurences(this String str, char probe)
        {
            // Ordinal char comparison, so case and culture do not matter; a null string throws.
            return str.Count<char>(tc => (tc == probe));
        }

        /// <summary>
        /// Normalizes a pathname by using '/' as directory separator.
        /// </summary>
        /// <param name="path">A pathname</param>
        /// <returns></returns>
        public static String NormalizePath(this String path)
        {
            // Each '\' becomes '/' whatever the platform's separators are; under Mono with path
            // mapping '/' is the separator and '\' the alternative one.
            return (path.Replace('\\', '/'));
        }

        /// <summary>
        /// Replaces parts of the current specified string with another specified string.
        /// </summary>
        /// <remarks>A simpler way of replacing portions of a string</remarks>
        /// <param name="current">A string to search and replace characters in</param>
        /// <param name="replace">The replacement string</param>
        /// <param name="start">The starting position of where to replace characters</param>
        /// <param name="end">The ending position of where to stop replacing characters</param>
        /// <returns>The manipulated string</returns>
        public static String ReplaceAtIndicies(this String current, String replace, int start, int end)
        {
            // The end index is inclusive, e.g. start 2, end 4 removes three characters before
            // inserting.
            end += 1;
            // A null input gives an empty string, but out-of-range indices still throw from
            // Remove.
            return current == null ? String.Empty : current.Remove(start, end - start).Insert(start, replace);
        }

        /// <summary>
        /// Changes string to a better to look upon state.
        /// </summary>
        /// <param name="rawString">
        /// Raw string value to be changed
        /// </param>
        /// <returns>
        /// Changed string value
        /// </returns>
        public static string ConvertRawStringIntoStringUsableForDisplay(string rawString)
        {
            // Characters before the first capital are dropped unless they are digits, e.g.
            // "myMovieProp" gives "Movie Prop" and "Ped1" stays "Ped1".
            StringBuilder stringBuilder = new StringBuilder();

            bool hasReachedFirstCapital = false;

            foreach (char character in rawString)
            {
                if (!hasReachedFirstCapital)
                {
                    hasReachedFirstCapital = char.IsUpper(character);
                }

                // If there is a value with a number eg. Ped1
                if (hasReachedFirstCapital || char.IsNumber(character))
                {
                    // If the capitalized value is a number eg. Ped1
                    if (char.IsNumber(character))
                    {
                        stringBuilder.Append(character);
                    }
                    else if (char.IsUpper(character))
                    {
                        // eg. Model Type - MyMovieProp
                        if (stringBuilder.Length > 0)
                        {
                            // A space goes before each capital except at the very start, so
                            // "MyMovieProp" becomes "My Movie Prop".
                            stringBuilder.Append(" ");
                        }

                        stringBuilder.Append(character);
                    }
                    else
                    {
                        stringBuilder.Append(character);
                    }
                }
            }

            return stringBuilder.ToString();
        }

        #endregion Extensions
    } // StringExtensions
} // LORVIVIO.Base.Extensions
