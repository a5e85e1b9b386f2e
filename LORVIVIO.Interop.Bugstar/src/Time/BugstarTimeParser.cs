using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LORVIVIO.Interop.Bugstar.Time
{
    /// <summary>
    /// Parse an input string holding a Bugstar time format into a BugstarTime object.
    /// </summary>
    public class BugstarTimeParser
    {
        #region Constants 

        /// <summary>
        /// Character representing Days in a Bugstar time 
        /// </summary>
        public const Char DaysChar = 'd';

        /// <summary>
        /// Character representing Hours in a Bugstar time 
        /// </summary>
        public const Char HoursChar = 'h';

        /// <summary>
        /// Character representing Minutes in a Bugstar time 
        /// </summary>
        public const Char MinutesChar = 'm';

        #endregion // Constants 

        #region Private Fields

        /// <summary>
        /// Regex that will parse a Bugstar time into named groups 'days', 'hours' and 'minutes'
        /// </summary>
        private readonly Regex _timeParseRegex =
            new Regex(string.Format("^(?<days>([0-9]\\d*(\\.\\d+)?){0})?\\s*(?<hours>([0-9]\\d*(\\.\\d+)?){1})?\\s*(?<minutes>([0-9]\\d*(\\.\\d+)?){2})?$",
                DaysChar, HoursChar, MinutesChar),
                RegexOptions.IgnoreCase);

        #endregion // Private Fields

        #region Public Methods

        /// <summary>
        /// Determine if a time string is a valid bugstar time format
        /// i.e. '5d 2h 1m'
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public bool IsValidTime(String input)
        {
            return _timeParseRegex.IsMatch(input);
        }

        /// <summary>
        /// Parse our input string to a BugstarTime object.
        /// </summary>
        /// <param name="input">String of format '5d 2h 1m'</param>
        /// <returns>An actual BugstarTime instance holding days, hours and minutes.</returns>
        public BugstarTime Parse(String input)
        {
            // Each part must be in the order days, hours, minutes, and each letter may appear only
            // once; "2h 5d" does not match.
            Match match = _timeParseRegex.Match(input);
            if (!match.Success)
                return null;

            Double? days = null;
            Double? hours = null;
            UInt32? minutes = null;

            // Days.
            if (match.Groups["days"].Success)
                days = this.ParseDouble(match.Groups["days"].Value);

            // Hours.
            if (match.Groups["hours"].Success)
                hours = this.ParseDouble(match.Groups["hours"].Value);

            // Minutes.
            if (match.Groups["minutes"].Success)
                minutes = (UInt32)this.ParseDouble(match.Groups["minutes"].Value);

            // Are we even parsing a Bugstar type string?
            if (!days.HasValue && !hours.HasValue && !minutes.HasValue)
                return null;

            // Missing parts count as zero.
            return new BugstarTime(days ?? 0, hours ?? 0, minutes ?? 0);
        }

        /// <summary>
        /// Try and parse our input string to a BugstarTime object.
        /// </summary>
        /// <param name="input">String of format '5d 2h 1m'</param>
        /// <param name="bugstarTime"></param>
        /// <returns>True if successful; otherwise false.</returns>
        public bool TryParse(String input, out BugstarTime bugstarTime)
        {
            bugstarTime = Parse(input);
            if (bugstarTime == null)
                return false;

            return true;
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Get the input without the ending Bugstar time identifier - i.e. '5d' == '5'
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private String GetInputWithoutTimeIdentifier(String input)
        {
            // Each matched group ends with its unit letter, so dropping the last character leaves
            // only the number.
            return input.Substring(0, input.Length - 1);
        }

        /// <summary>
        /// Parses a double value out of the input string i.e. 5d or 2h or 5m.
        /// </summary>
        /// <param name="input"></param>
        private Double? ParseDouble(String input)
        {
            if (input == null)
                return null;

            String inputValue = GetInputWithoutTimeIdentifier(input);
            // Invariant culture keeps '.' as the decimal separator whatever the current culture
            // is.
            return Double.Parse(inputValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses an integer value out of the input string i.e. 5d or 2h or 5m.
        /// </summary>
        /// <param name="input"></param>
        private Int32? ParseInt(String input)
        {
            if (input == null)
                return null;

            String inputValue = GetInputWithoutTimeIdentifier(input);
            // Uses the current culture, unlike ParseDouble.
            return Int32.Parse(inputValue);
        }

        #endregion // Private Methods
    } // BugstarTimeParser
}
