using System;
using System.Text;

namespace LORVIVIO.SourceControl.Perforce.Util
{

    /// <summary>
    /// Class wrapping Perforce ascii encoding/decoding functions.
    /// </summary>
    public static class AsciiExpansion
    {
        #region Static Controller Methods
        /// <summary>
        /// Create a new ascii expanded filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static String Expand(String filename)
        {
            String retval = filename;
            // Percent comes first in the expansion list so that the codes written for the other
            // characters are not expanded again.
            foreach (char replace in expansion)
            {
                UInt32 expch = Convert.ToUInt32(replace);
                // Writes the uppercase hex code, e.g. '@' becomes "%40" and '#' becomes "%23".
                retval = retval.Replace(replace.ToString(), String.Format("%{0:X}", expch));
            }
            return (retval);
        }

        /// <summary>
        /// Create a new Ascii un-expanded (collapsed) filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static String Collapse(String filename)
        {
            String retval = filename;
            // Collapse walks the same list in reverse, so "%25" turns back into '%' only after the other codes
            // are searched for.
            for (int i = expansion.Length - 1; i >= 0; i--)
            {
                char replace = expansion[i];
                UInt32 expch = Convert.ToUInt32(replace);
                String search = String.Format("%{0:X}", expch); 
                retval = retval.Replace(search, replace.ToString());
            }
            return (retval);
        }
        #endregion // Static Controller Methods

        #region Static Class Members
        internal static readonly char AT = '@';
        internal static readonly char HASH = '#';
        internal static readonly char STAR = '*';
        internal static readonly char PERCENT = '%';
        /// <summary>
        /// The order of this array sets the replacement order in both Expand and Collapse.
        /// </summary>
        internal static readonly char[] expansion = { PERCENT, AT, HASH, STAR };
        #endregion // Static Class Members
    }

} // LORVIVIO.SourceControl.Perforce.Util namespace
