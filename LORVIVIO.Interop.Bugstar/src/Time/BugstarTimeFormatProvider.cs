using System;

namespace LORVIVIO.Interop.Bugstar.Time
{
    /// <summary>
    /// Custom format provider used to format time according to Bugstar's rules.
    /// </summary>
    public class BugstarTimeFormatProvider : IFormatProvider, ICustomFormatter
    {
        /// <summary>
        /// Convert (format) the current value to a Bugstar-specific formatted string representation.
        /// </summary>
        /// <param name="format">!Not Used!</param>
        /// <param name="arg">The time value to format, either as a BugstarTime or a number of minutes</param>
        /// <param name="formatProvider">The current format provider to test.</param>
        /// <returns>A Bugstar-specific formatted string representation; null if the provider is not this one or arg is null</returns>
        public String Format(String format, Object arg, IFormatProvider formatProvider)
        {
            // Any other provider, or a null value, yields null so String.Format falls back to its
            // default formatting.
            if (!formatProvider.Equals(this) || arg == null)
                return null;

            if (arg is BugstarTime)
            {
                BugstarTime time = (BugstarTime)arg;
                return ConvertBugstarTimeToString(time.Days, time.Hours, time.Minutes, Convert.ToInt32(time.TotalMinutes));
            }
            else
            {
                // Any other argument is read as a count of minutes; 845 gives 1 day, 6 hours, 5
                // minutes, the same split as BugstarTime.
                Double totalMins = Convert.ToDouble(arg);
                Double remainingMins = totalMins;
                Int32 daysPart = (Int32)Math.Floor(remainingMins / 480.0);
                remainingMins -= (UInt32)(daysPart * BugstarTime.LengthOfWorkDayInHours * 60);

                Int32 hoursPart = (Int32)Math.Floor(remainingMins / 60.0);
                remainingMins -= (UInt32)(hoursPart * 60);

                Int32 minutesPart = (Int32)remainingMins;

                return ConvertBugstarTimeToString(daysPart, hoursPart, minutesPart, (Int32)totalMins);
            }
        }

        /// <summary>
        /// Returns an object that provides formatting services for the specified type.
        /// </summary>
        /// <param name="formatType">An object that specifies the type of format object to return.</param>
        /// <returns>An instance of the object specified by formatType, if the IFormatProvider implementation can supply that type of object; otherwise, null.</returns>
        public Object GetFormat(Type formatType)
        {
            // String.Format asks for an ICustomFormatter; returning this routes every argument
            // through Format above.
            if (formatType == typeof(ICustomFormatter))
                return this;

            return null;
        }

        /// <summary>
        /// Builds the Bugstar time string (e.g. '5d 2h 1m') from its parts.
        /// </summary>
        /// <param name="daysPart"></param>
        /// <param name="hoursPart"></param>
        /// <param name="minutesPart"></param>
        /// <param name="totalMinutes"></param>
        private String ConvertBugstarTimeToString(Int32 daysPart, Int32 hoursPart, Int32 minutesPart, Int32 totalMinutes)
        {
            String bugstarizedTime = String.Empty;

            // Zero is written as "0m" because every part would otherwise be skipped, leaving an
            // empty string.
            if(totalMinutes == 0)
            {
                return "0m";
            }

            // Zero parts are omitted, so 480 minutes is "1d" and 61 minutes is "1h 1m".
            if (daysPart > 0)
            {
                bugstarizedTime += String.Format("{0}{1} ", daysPart, BugstarTimeParser.DaysChar);
            }
            if (hoursPart > 0)
            {
                bugstarizedTime += String.Format("{0}{1} ", hoursPart, BugstarTimeParser.HoursChar);
            }
            if (minutesPart > 0)
            {
                bugstarizedTime += String.Format("{0}{1}", minutesPart, BugstarTimeParser.MinutesChar);
            }

            // Trim removes the trailing space left when the last written part is days or hours.
            return bugstarizedTime.Trim();
        }
    } // BugstarTimeFormatProvider
}
