using System;
using System.Text;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="String"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces every occurrence of oldValue, compared without case, with newValue.
        /// </summary>
        public static String ReplaceIgnoreCase(this String input, String oldValue, String newValue)
        {
            if (String.IsNullOrEmpty(input) || String.IsNullOrEmpty(oldValue))
            {
                return input;
            }

            StringBuilder result = new StringBuilder(input.Length);
            int start = 0;
            int index;
            while ((index = input.IndexOf(oldValue, start, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                result.Append(input, start, index - start);
                result.Append(newValue);
                start = index + oldValue.Length;
            }
            result.Append(input, start, input.Length - start);
            return result.ToString();
        }

        /// <summary>
        /// The input without the suffix at its end; input that doesn't end with it is returned as
        /// it is.
        /// </summary>
        public static String RemoveFromEnd(this String input, String suffix)
        {
            if (!String.IsNullOrEmpty(suffix) && input.EndsWith(suffix, StringComparison.Ordinal))
            {
                return input.Substring(0, input.Length - suffix.Length);
            }
            return input;
        }

        /// <summary>
        /// Splits the string at each occurrence of the separator string.
        /// </summary>
        public static String[] Split(this String input, String separator, StringSplitOptions options)
        {
            return input.Split(new[] { separator }, options);
        }
    }
}
