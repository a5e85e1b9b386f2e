using System;

namespace LORVIVIO.Interop.Bugstar.Time
{
    /// <summary>
    /// A helper class for bugstar's distinct representation of time.
    /// </summary>
    public class BugstarTime
    {
        #region Constants 

        public const Int32 LengthOfOneHourInMinutes = 60;
        public const Int32 LengthOfWorkDayInHours = 8;

        #endregion // Constants 

        #region Private Static Fields

        private static readonly IFormatProvider BugstarTimeFormatProvider =
            new BugstarTimeFormatProvider();

        #endregion // Private Static Fields

        #region Constructors

        /// <summary>
        /// Default constructor for a bugstar time object, calculates all properties
        /// </summary>
        /// <param name="days"></param>
        /// <param name="hours"></param>
        /// <param name="minutes"></param>
        public BugstarTime(Double days, Double hours, UInt32 minutes)
        {
            // All parts are summed as minutes using 8-hour workdays, e.g. 1.5 days, 2 hours, 5
            // minutes = 720 + 120 + 5 = 845 minutes.
            Double totalMins = minutes;
            totalMins += (hours * 60);
            totalMins += (days * 8 * 60);
            // Fractions below one minute are dropped, so 0.01 hours (0.6 minutes) becomes 0
            // minutes.
            TotalMinutes = (UInt32)Math.Floor(totalMins);
            TotalHours = (TotalMinutes / 60.0);
            // TotalDays counts workdays: 845 minutes is 14.083 hours and 1.76 days.
            TotalDays = (TotalHours / 8.0);

            UInt32 remainingMinutes = TotalMinutes;
            // 480 is one 8-hour workday in minutes; 845 minutes splits into 1 day, 365 left, then
            // 6 hours and 5 minutes.
            Days = (Int32)Math.Floor(remainingMinutes / 480.0);
            remainingMinutes -= (UInt32)(Days * 8 * BugstarTime.LengthOfOneHourInMinutes);

            Hours = (Int32)Math.Floor(remainingMinutes / 60.0);
            remainingMinutes -= (UInt32)(Hours * BugstarTime.LengthOfOneHourInMinutes);

            Minutes = (Int32)remainingMinutes;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// The number of whole days in this time span.
        /// </summary>
        public Int32 Days
        {
            get;
            private set;
        }

        /// <summary>
        /// The number of whole hours in this time span.
        /// </summary>
        public Int32 Hours
        {
            get;
            private set;
        }

        /// <summary>
        /// The number of whole minutes in this time span.
        /// </summary>
        public Int32 Minutes
        {
            get;
            private set;
        }

        /// <summary>
        /// The total number of days in decimal format (e.g. 1.5 days).
        /// </summary>
        public Double TotalDays
        {
            get;
            private set;
        }

        /// <summary>
        /// The total number of hours in decimal format (e.g. 1.5 hours).
        /// </summary>
        public Double TotalHours
        {
            get;
            private set;
        }

        /// <summary>
        /// The total number of whole minutes.
        /// </summary>
        public UInt32 TotalMinutes
        {
            get;
            private set;
        }

        #endregion // Properties

        /// <summary>
        /// Gets a string representation of the BugstarTime given
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static String ConvertBugstarTimeToString(BugstarTime time)
        {
            // The custom provider is passed so "{0}" is formatted as "1d 6h 5m" rather than by
            // ToString, which would call back here.
            return String.Format(BugstarTimeFormatProvider, "{0}", time);
        }

        /// <summary>
        /// String override for the time for display
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return BugstarTime.ConvertBugstarTimeToString(this);
        }
    } // BugstarTime
}
