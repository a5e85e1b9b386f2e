using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="TimeSpan"/>.
    /// </summary>
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Short readable form listing the non-zero units, largest first: "1d 2h 3m 4s", "1.5s" or
        /// "250ms". A zero span gives "0s".
        /// </summary>
        public static String ToReadableStringShort(this TimeSpan timeSpan)
        {
            String sign = timeSpan < TimeSpan.Zero ? "-" : String.Empty;
            timeSpan = timeSpan.Duration();

            if (timeSpan.TotalSeconds < 1.0)
            {
                return timeSpan == TimeSpan.Zero ? "0s" : String.Format("{0}{1}ms", sign, timeSpan.Milliseconds);
            }

            List<String> parts = new List<String>();
            if (timeSpan.Days > 0)
                parts.Add(timeSpan.Days + "d");
            if (timeSpan.Hours > 0)
                parts.Add(timeSpan.Hours + "h");
            if (timeSpan.Minutes > 0)
                parts.Add(timeSpan.Minutes + "m");
            if (timeSpan.Seconds > 0 || timeSpan.Milliseconds > 0)
            {
                parts.Add(timeSpan.Milliseconds > 0 && timeSpan.TotalMinutes < 1.0
                    ? String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###}s", timeSpan.Seconds + timeSpan.Milliseconds / 1000.0)
                    : timeSpan.Seconds + "s");
            }
            return sign + String.Join(" ", parts);
        }
    }
}
