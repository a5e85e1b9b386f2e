using System;

namespace LORVIVIO.TechArt.Utilities
{
    public static class EnumUtilities
    {
        /// <summary>
        /// Converts a given string value to it's enum value.
        /// </summary>
        public static T Parse<T>(string input)
        {
            // Matches a name or numeric string case-sensitively. Unknown names throw
            // ArgumentException, and T must be an enum type.
            return (T)Enum.Parse(typeof(T), input);
        }
    }
}
