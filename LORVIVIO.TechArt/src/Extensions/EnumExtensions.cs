using System;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Extension methods for enum values.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The value's name in lower case (e.g. a command name).
        /// </summary>
        public static String ToLowerString(this Enum value)
        {
            return value.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// The value's name in upper case.
        /// </summary>
        public static String ToUpperString(this Enum value)
        {
            return value.ToString().ToUpperInvariant();
        }
    }
}
