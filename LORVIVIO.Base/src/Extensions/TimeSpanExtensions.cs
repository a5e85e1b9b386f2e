using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// System.TimeSpan extension methods.
    /// </summary>
    public static class TimeSpanExtensions
    {
        #region Extensions
        /// <summary>
        /// The time span in words, largest unit first, leaving out zero parts
        /// (e.g. "1 hour 2 minutes 3.5 seconds"; "0 seconds" for zero).
        /// </summary>
        public static String ToHumanReadableString(this TimeSpan span)
        {
            List<String> parts = new List<String>();
            String sign = span < TimeSpan.Zero ? "-" : String.Empty;
            span = span.Duration();

            AddPart(parts, span.Days, "day");
            AddPart(parts, span.Hours, "hour");
            AddPart(parts, span.Minutes, "minute");
            double seconds = span.Seconds + span.Milliseconds / 1000.0;
            if (seconds > 0.0 || parts.Count == 0)
            {
                parts.Add(String.Format("{0:0.###} {1}", seconds, seconds == 1.0 ? "second" : "seconds"));
            }

            return sign + String.Join(" ", parts);
        }
        #endregion // Extensions

        #region Private Methods
        /// <summary>
        /// Adds "n unit(s)" when n is not zero.
        /// </summary>
        private static void AddPart(List<String> parts, int value, String unit)
        {
            if (value != 0)
            {
                parts.Add(String.Format("{0} {1}{2}", value, unit, value == 1 ? String.Empty : "s"));
            }
        }
        #endregion // Private Methods
    }
}
