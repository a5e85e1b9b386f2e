using LORVIVIO.Interop.Bugstar.Attributes;
using System;
using System.ComponentModel;
using System.Linq;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Helper methods for translating bug state properties.
    /// </summary>
    public static class BugStateUtils
    {
        #region Public Static Methods
        /// <summary>
        /// Returns the bug state value from the given string. If the string doesn't
        /// match an enum value an exception is thrown.
        /// </summary>
        /// <param name="data">The string to parse</param>
        /// <returns>The bug state representation of the passed in string</returns>
        public static BugState FromBugstarString(String data)
        {
            // An unrecognised string is an error here rather than a default state, so bad server
            // data surfaces at parse time.
            BugState result;
            if (!BugstarDataExtensions.TryGetBugstarEnumFromString(data, out result))
            {
                // InvalidEnumArgumentException signals a string that matched no BugState.
                throw (new InvalidEnumArgumentException("Failed to parse BugState!"));
            }
            return (result);
        }

        /// <summary>
        /// Returns the bugstar string for the given bug state enum value.
        /// </summary>
        public static String ToBugstarString(this BugState state)
        {
            // The returned string comes from the enum value's Bugstar data, so it mirrors what
            // FromBugstarString accepts.
            return (state.GetBugstarData());
        }
        #endregion // Public Static Methods
    } // BugStateUtils
} // LORVIVIO.Interop.Bugstar
