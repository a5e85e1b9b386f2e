/*
 * Anchors Unix time at midnight on 1 January 1970 UTC, converts epoch seconds to DateTime and
 * tests for that instant.
 */
using System;

namespace LORVIVIO.Base.Extensions
{

    public static class DateTimeUtils
    {
        public static readonly DateTime c_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static bool IsUnixEpoch(this DateTime t)
        {
            // Equality compares ticks only and ignores Kind.
            return t == c_epoch;
        }

        public static DateTime CreateFromEpochSeconds(ulong seconds)
        {
            return c_epoch.AddSeconds(seconds);
        }
    }

} // LORVIVIO.Base.Extensions namespace
