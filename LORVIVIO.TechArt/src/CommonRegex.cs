using System.Text.RegularExpressions;

namespace LORVIVIO.TechArt
{
	/// <summary>
	/// Every pattern is anchored at both ends and uses '*', so an empty string matches all of them.
	/// </summary>
	public static class CommonRegex
    {
        /// <summary>
        /// Regex for checking letters and numbers
        /// </summary>
        public static Regex LettersAndNumbers
        {
            get;
        } = new Regex(@"^[0-9a-zA-Z]*$");

        /// <summary>
        /// Regex for checking Words and Forward Slashes
        /// </summary>
        public static Regex WordAndForwardSlashes
        {
            // \w follows .NET rules, so it also accepts underscore and non-Latin letters and
            // digits.
            get;
        } = new Regex(@"^[\w/]*$");

        /// <summary>
        /// Regex for checking Words and spaces
        /// </summary>
        public static Regex WordAndSpaces
        {
            get;
        } = new Regex(@"^[\w ]*$");

        /// <summary>
        /// Regex for checking just words
        /// </summary>
        public static Regex Word
        {
            get;
        } = new Regex("^[\\w]*$");
    }
}
