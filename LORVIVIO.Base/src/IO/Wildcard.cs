using System;
using System.Text.RegularExpressions;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// A regular expression made from a file wildcard: '*' matches any run of characters, '?' any
    /// one character, everything else itself. The whole input must match.
    /// </summary>
    public class Wildcard : Regex
    {
        #region Constructor(s)
        /// <summary>
        /// Case-sensitive wildcard.
        /// </summary>
        public Wildcard(String pattern)
            : base(WildcardToRegex(pattern))
        {
        }

        /// <summary>
        /// Wildcard with the given regular expression options (e.g. IgnoreCase).
        /// </summary>
        public Wildcard(String pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// The regular expression for a wildcard, e.g. "^.*\.txt$" for "*.txt".
        /// </summary>
        private static String WildcardToRegex(String pattern)
        {
            return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        }
        #endregion // Static Methods
    }
}
