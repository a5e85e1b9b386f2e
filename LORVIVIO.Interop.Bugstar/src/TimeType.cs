using System;
using System.Linq;
using LORVIVIO.Interop.Bugstar.Attributes;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Conversions of <see cref="TimeType"/> (declared in Defines.cs) to and from the service's
    /// text.
    /// </summary>
    public static class TimeTypeUtils
    {
        /// <summary>
        /// Gets the time type from string returns unknown as default
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static TimeType FromBugstarString(String data)
        {
            TimeType timeType;
            // Any code that matches no member, including a missing or malformed one, becomes
            // Unknown rather than an error.
            if (!BugstarDataExtensions.TryGetBugstarEnumFromString(data, out timeType))
                timeType = TimeType.Unknown;
            return timeType;
        }

        public static String ToBugstarString(this TimeType timeType)
        {
            return timeType.GetBugstarData();
        }
    }
}
