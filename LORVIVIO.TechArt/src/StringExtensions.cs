using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace LORVIVIO.TechArt
{
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces every "$(key)" with its value, applying entries in dictionary order, so a value
        /// that contains another token may be expanded again by a later entry. Unmatched tokens are
        /// left as they are.
        /// </summary>
        public static String Tokenise(this String InputString, Dictionary<String, String> TokenDictionary)
        {
            StringBuilder ProcessedString = new StringBuilder(InputString);

            foreach (KeyValuePair<String, String> Token in TokenDictionary)
            {
                ProcessedString.Replace(String.Format("$({0})", Token.Key), Token.Value);
            }

            return ProcessedString.ToString();
        }

        /// <summary>
        /// A regex matching the whole text against a wildcard pattern: "*" stands for any run of
        /// characters and "?" for one; everything else is literal. With wrapWithWildCards the
        /// pattern may match anywhere in the text.
        /// </summary>
        public static Regex WildCardToRegularExpression(this String Pattern, Boolean IgnoreCase, Boolean WrapWithWildCards)
        {
            String WildCardPattern = WrapWithWildCards ? "*" + Pattern + "*" : Pattern;
            String RegexPattern = "^" + Regex.Escape(WildCardPattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return new Regex(RegexPattern, IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }
    }
}
