using System;
using System.Text.RegularExpressions;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a markup extension and converter that allows a camel cased property value to be
    /// split appropriately.
    /// </summary>
    public class CamelCaseSplitConverter : BindingConverter<string, string>
    {
        #region Fields
        private static readonly Regex CamelCaseSplitRegex;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="CamelCaseSplitConverter"/> class.
        /// </summary>
        static CamelCaseSplitConverter()
        {
            // Splits at zero-width positions before an uppercase letter that follows a lowercase
            // letter or digit, before the first digit of a number, and before an uppercase letter
            // followed by lowercase, which breaks runs of capitals. For example, "HTTPServerName"
            // becomes "HTTP Server Name" and "Level10" becomes "Level 10". Compiled because it is
            // shared by every instance.
            CamelCaseSplitRegex = new Regex(
                @"(?<!(^|[A-Z]))(?=[A-Z])|(?<!(^|[0-9]))(?=[0-9])|(?<!^)(?=[A-Z][a-z])",
                RegexOptions.Compiled);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CamelCaseSplitConverter"/> class.
        /// </summary>
        public CamelCaseSplitConverter()
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Converts the supplied value from its original combined form to one with spaces.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The converted value.
        /// </returns>
        public static string Convert(string value)
        {
            // Blank or null input is returned unchanged, including whitespace.
            if (String.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            // The split is at zero-width points, so no characters are lost and joining with single
            // spaces only inserts separators.
            string[] values = CamelCaseSplitRegex.Split(value);
            return String.Join(" ", values);
        }

        /// <summary>
        /// Converts the supplied value from its original combined form to one with spaces.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The converted value.
        /// </returns>
        protected override string ConvertOverride(string value)
        {
            // Same rules as the static Convert, but reached through the binding path after the
            // base type checks.
            if (String.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            string[] values = CamelCaseSplitRegex.Split(value);
            return String.Join(" ", values);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.CamelCaseSplitConverter {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
