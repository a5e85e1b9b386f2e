/*
 * Converts minute totals into working-time units, where a day is the configured working hours and
 * a week is that day times the number of working days. Convert splits a total into whole weeks,
 * days, hours and leftover minutes, and ToReadableString formats that split for display.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt
{

    public class WorkingTimeConverter
    {
        /// <summary>
        /// Five 8-hour days: 480 minutes a day and 2400 minutes a week.
        /// </summary>
        static public WorkingTimeConverter Standard = new WorkingTimeConverter(new HashSet<DayOfWeek>() { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday }, 8);

        #region Constructor(s)
        private readonly float _numberOfMinutesInAWorkingDay;
        private readonly float _numberOfMinutesInAWorkingHour;
        private readonly float _numberOfMinutesInAWorkingWeek;

        /// <summary>
        /// Only the number of working days is kept, not which days they are.
        /// </summary>
        private WorkingTimeConverter(HashSet<DayOfWeek> workingDays, float hoursInWorkingDay)
        {
            _numberOfMinutesInAWorkingHour = 60;
            _numberOfMinutesInAWorkingDay = hoursInWorkingDay * _numberOfMinutesInAWorkingHour;
            _numberOfMinutesInAWorkingWeek = _numberOfMinutesInAWorkingDay * workingDays.Count;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Returns fractional working days: 600 minutes with Standard gives 1.25.
        /// </summary>
        public float ConvertToDays(float totalMinutes)
        {
            return (totalMinutes / _numberOfMinutesInAWorkingDay);
        }

        public float ConvertToWeeks(float totalMinutes)
        {
            return (totalMinutes / _numberOfMinutesInAWorkingWeek);
        }

        /// <summary>
        /// Subtracts whole weeks, then days, then hours, in that order. With Standard, 3000 minutes
        /// gives 1 week (600 left), 1 day (120 left), 2 hours and 0 minutes, returned minutes-first
        /// as (0, 2, 1, 1). A leftover fraction of a minute is truncated, and a negative total
        /// leaves every unit at zero with negative minutes.
        /// </summary>
        public (int minutes, int hours, int days, int weeks) Convert(float totalMinutes)
        {
            float minutes = totalMinutes;

            int weeks = 0;
            while (minutes >= _numberOfMinutesInAWorkingWeek)
            {
                weeks++;
                minutes -= _numberOfMinutesInAWorkingWeek;
            }

            int days = 0;
            while (minutes >= _numberOfMinutesInAWorkingDay)
            {
                days++;
                minutes -= _numberOfMinutesInAWorkingDay;
            }

            int hours = 0;
            while (minutes >= _numberOfMinutesInAWorkingHour)
            {
                hours++;
                minutes -= _numberOfMinutesInAWorkingHour;
            }

            return ((int)minutes, hours, days, weeks);
        }

        /// <summary>
        /// Appends each nonzero unit from weeks down, in singular or plural form, with no separator
        /// between parts, and stops once maxParts units have been written. Zero units are skipped
        /// and not counted. With Standard and the default of 2, 2460 minutes gives "1 Week1 Hour",
        /// and a total under one minute gives an empty string.
        /// </summary>
        public string ToReadableString(float totalMinutes, int maxParts = 2)
        {
            string readableString = String.Empty;
            int partCount = 0;

            (int minutes, int hours, int days, int weeks) timeSet = Convert(totalMinutes);
            if (timeSet.weeks == 1)
            {
                readableString += String.Format("{0} Week", timeSet.weeks);
                partCount+=1;
            }

            if (timeSet.weeks > 1)
            {
                readableString += String.Format("{0} Weeks", timeSet.weeks);
                partCount += 1;
            }

            if (partCount == maxParts)
            {
                return readableString;
            }

            if (timeSet.days == 1)
            {
                readableString += String.Format("{0} Day", timeSet.days);
                partCount += 1;
            }
            if (timeSet.days > 1)
            {
                readableString += String.Format("{0} Days", timeSet.days);
                partCount += 1;
            }

            if (partCount == maxParts)
            {
                return readableString;
            }

            if (timeSet.hours == 1)
            {
                readableString += String.Format("{0} Hour", timeSet.hours);
                partCount += 1;
            }
            if (timeSet.hours > 1)
            {
                readableString += String.Format("{0} Hours", timeSet.hours);
                partCount += 1;
            }

            if (partCount == maxParts)
            {
                return readableString;
            }

            // Minutes come last and the method returns after them without counting them.
            if (timeSet.minutes == 1)
            {
                readableString += String.Format("{0} Minute", timeSet.minutes);
            }
            if (timeSet.minutes > 1)
            {
                readableString += String.Format("{0} Minutes", timeSet.minutes);
            }

            return readableString;
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.TechArt namespace
