using System;
using System.Linq;
using LORVIVIO.Interop.Bugstar.Attributes;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Each member carries the server code it maps to; the codes are not consecutive, so the
    /// numeric enum value is never the server code.
    /// </summary>
    public enum TimeType
    {
        [BugstarData("0")]
        Unknown,

        [BugstarData("1")]
        White,

        [BugstarData("5")]
        Blue,

        [BugstarData("15")]
        Red,

        [BugstarData("20")]
        Yellow,

        [BugstarData("30")]
        Purple,
    }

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
