using System;
using System.Text;

namespace LORVIVIO.Interop.Perforce.Commands
{
    /// <summary>
    /// Provides methods for expanding and collapsing Ascii values back and forth in strings.
    /// </summary>
    public static class AsciiExpansion
    {
        #region Static Members

        /// <summary>
        /// The '@' character.
        /// </summary>
        private static readonly char AT = '@';

        /// <summary>
        /// The '#' character.
        /// </summary>
        private static readonly char HASH = '#';

        /// <summary>
        /// The '%' character.
        /// </summary>
        private static readonly char PERCENT = '%';

        /// <summary>
        /// The '*' character.
        /// </summary>
        private static readonly char STAR = '*';

        /// <summary>
        /// Characters that will require escaping for a valid filename.
        /// </summary>
        private static readonly char[] Expansion = new char[] { PERCENT, AT, HASH, STAR };
        #endregion

        #region Public Methods

        /// <summary>
        /// Expands Ascii % block starting at 0x40 or l0.
        /// </summary>
        public static string Expand(String filename)
        {
            // Percent is replaced first, so the '%' written by the later replacements is not
            // expanded again. For example, "a@b" becomes "a%40b".
            string revisedName = filename;

            foreach (char expandable in Expansion)
            {
                uint asciiValue = Convert.ToUInt32(expandable);
                // "X" formatting gives uppercase hex: '*' becomes "%2A".
                revisedName = revisedName.Replace(expandable.ToString(), String.Format("%{0:X}", asciiValue));
            }

            return revisedName;
        }

        /// <summary>
        /// Collapses Ascii % block starting at 0x40 or l0.
        /// </summary>
        public static string Collapse(String filename)
        {
            string revisedName = filename;
            // The sequences are collapsed in reverse order, percent last, so "%2540" becomes
            // "%40" and not "@". Lowercase sequences such as "%2a" are left as they are.
            for (int i = Expansion.Length - 1; i >= 0; i--)
            {
                char expanded = Expansion[i];
                uint asciiValue = Convert.ToUInt32(expanded);
                string seq = String.Format("%{0:X}", asciiValue);
                revisedName = revisedName.Replace(seq, expanded.ToString());
            }

            return revisedName;
        }

        #endregion
    }
} // LORVIVIO.Interop.Perforce.Commands namespace
