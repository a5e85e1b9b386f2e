using System;
using System.Collections.Generic;
using System.Text;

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
    }
}
