using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Reads values out of text laid out like a mask, e.g. "Change 1234 created." against the
    /// mask "Change $(changelist_number) created." gives changelist_number = "1234".
    /// </summary>
    public static class TokenUtilities
    {
        private static readonly Regex TokenRegex = new Regex(@"\$\((\w+)\)");

        /// <summary>
        /// The value each "$(name)" of the mask stands for in the input.
        /// </summary>
        /// <exception cref="FormatException">When the input does not have the mask's layout.</exception>
        public static Dictionary<String, String> ExtractTokens(String input, String mask)
        {
            List<String> names = new List<String>();
            StringBuilder pattern = new StringBuilder("^");
            int position = 0;
            foreach (Match token in TokenRegex.Matches(mask))
            {
                pattern.Append(Regex.Escape(mask.Substring(position, token.Index - position)));
                pattern.Append("(.*?)");
                names.Add(token.Groups[1].Value);
                position = token.Index + token.Length;
            }
            pattern.Append(Regex.Escape(mask.Substring(position)));
            pattern.Append("$");

            Match match = Regex.Match(input, pattern.ToString(), RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new FormatException(String.Format("[{0}] does not match the mask [{1}].", input, mask));
            }

            Dictionary<String, String> tokens = new Dictionary<String, String>();
            for (int i = 0; i < names.Count; ++i)
            {
                tokens[names[i]] = match.Groups[i + 1].Value;
            }
            return tokens;
        }
    }
}
