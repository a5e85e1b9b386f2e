using System;

namespace LORVIVIO.Base.Extensions
{

    public static class DateTimeExtensions
    {
        /// <summary>
        /// Determines whether a DateTime instance is earlier than another.
        /// </summary>
        public static bool IsEarlierThan(this DateTime t1, DateTime t2)
        {
            return DateTime.Compare(t1, t2) < 0;
        }

        public static bool IsEarlierThanOrEqual(this DateTime t1, DateTime t2)
        {
            return DateTime.Compare(t1, t2) <= 0;
        }

        /// <summary>
        /// Determines whether a DateTime instance is later than another.
        /// </summary>
        public static bool IsLaterThan(this DateTime t1, DateTime t2)
        {
            return DateTime.Compare(t1, t2) > 0;
        }

        public static bool IsLaterThanOrEqual(this DateTime t1, DateTime t2)
        {
            return DateTime.Compare(t1, t2) >= 0;
        }

        /// <summary>
        /// Work out the DateTime from the current DateTime that corresponds
        /// to the supplied day of the week (e.g. Monday)
        /// </summary>
        /// <param name="dt">The current DateTime</param>
        /// <param name="startOfWeek">The day of the week to use as a starting point. Typically DayOfWeek.Monday.</param>
        /// <returns>The start of the week of the current DateTime</returns>
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // Days since the requested start day, wrapped into 0..6; for example Sunday (0) with a
            // Monday (1) start gives -1, plus 7 gives 6.
            int diff = (int)dt.DayOfWeek - (int)startOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }
            // Going back diff days and dropping the time of day gives midnight of the start day,
            // keeping the Kind of dt.
            return dt.AddDays(-1 * diff).Date;
        }
    }

} // LORVIVIO.Base.Extensions namespace
