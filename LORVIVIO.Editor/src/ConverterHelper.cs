using System;
using System.Globalization;
using System.Windows.Media;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// A helper class used to perform the various conversions that are used throughout the application.
    /// </summary>
    public static class ConverterHelper
    {
        #region Constant Fields
        /// <summary>
        /// The number of decimals to include in the string created when converting from a standard
        /// floating point value.
        /// </summary>
        private const int _standardDecimals = 6;

        /// <summary>
        /// The number of decimals to include in the string created when converting from a
        /// floating point value to a high precision string.
        /// </summary>
        private const int _highPrecisionDecimals = 9;
        #endregion

        #region Color Methods
        /// <summary>
        /// Converts a colour object into an unsigned integer value.
        /// </summary>
        /// <param name="value">The value that is to be converted.</param>
        /// <returns>The integer representation of the colour.</returns>
        public static int ColorToIntHelper(Color value)
        {
            // With A of 0x80 or more the result is negative, because the alpha shift sets the sign
            // bit.
            return value.A << 24 | value.R | value.G << 8 | value.B << 16;
        }

        /// <summary>
        /// Converts a colour object into an unsigned integer value.
        /// </summary>
        /// <param name="value">The value that is to be converted.</param>
        /// <returns>The uint representation of the colour.</returns>
        public static uint ColorToUintHelper(Color value)
        {
            // Same ABGR layout as ColorToIntHelper; the cast reinterprets the bits, so A=0xFF
            // yields a value of 0xFF000000 or more rather than a negative one.
            return (uint)(value.A << 24 | value.R | value.G << 8 | value.B << 16);
        }

        /// <summary>
        /// Converts an unsigned integer value into a colour object.
        /// </summary>
        /// <param name="value">The value that is to be converted.</param>
        /// <returns>The colour representation of the integer.</returns>
        public static Color IntToColorHelper(int value)
        {
            // The mask is a long constant, so value is widened first; for a negative value the
            // sign-extended high bits are cleared by the mask before the shift.
            byte a = (byte)((value & 0xFF000000) >> 24);
            byte b = (byte)((value & 0x00FF0000) >> 16);
            byte g = (byte)((value & 0x0000FF00) >> 8);
            byte r = (byte)(value & 0x000000FF);

            return Color.FromArgb(a, r, g, b);
        }
        #endregion

        #region Floating Point Methods
        /// <summary>
        /// Converts a floating point value into a string, accounting for anomalies with the standard render of very small and very large values.
        /// </summary>
        /// <param name="value">The floating point value that is to be rendered to the string.</param>
        /// <param name="highPrecision">
        /// A value indicating whether the string is being render to a high precision, nine decimal place output.
        /// </param>
        /// <returns>A new string representation of the floating point value.</returns>
        public static string FloatToStringHelper(float value, bool highPrecision)
        {
            // The "R" round-trip format gives the shortest string that parses back to the same
            // value; it switches to exponent notation for very small or very large magnitudes.
            string standardRendering = value.ToString("R");
            if (standardRendering.Contains("E"))
            {
                // Exponent form cannot be parsed into a decimal safely, so fixed-point formatting
                // is used instead. Example: 1E-07 becomes "0.000000".
                return value.ToString(highPrecision ? "F9" : "F6");
            }

            int decimals = highPrecision ? _highPrecisionDecimals : _standardDecimals;
            // Parsing into decimal rounds on exact decimal digits, avoiding binary rounding
            // artefacts. Parsing uses the current culture, as does the earlier ToString.
            var number = decimal.Parse(standardRendering);
            // decimal.Round uses banker's rounding, so a trailing 5 rounds to the even digit.
            string rounded = decimal.Round(number, decimals).ToString();
            // The rounded string may hold fewer decimals than required, or none for a whole
            // number, so it is padded to exactly the required count.
            return FloatingPointStringIntoString(rounded, decimals);
        }

        /// <summary>
        /// Converts a double precision floating point value into a string, accounting for anomalies with the standard render of very small and very large values.
        /// </summary>
        /// <param name="value">The floating point value that is to be rendered to the string.</param>
        /// <param name="highPrecision">
        /// A value indicating whether the string is being render to a high precision, nine decimal place output.
        /// </param>
        /// <returns>A new string representation of the floating point value.</returns>
        public static string DoubleToStringHelper(double value, bool highPrecision)
        {
            string standardRendering = value.ToString("R");
            if (standardRendering.Contains("E"))
            {
                return value.ToString(highPrecision ? "F9" : "F6");
            }

            int decimals = highPrecision ? _highPrecisionDecimals : _standardDecimals;
            var number = decimal.Parse(standardRendering);
            string rounded = decimal.Round(number, decimals).ToString();
            return FloatingPointStringIntoString(rounded, decimals);
        }

        /// <summary>
        /// Properly formats floating point string which has been rounded to an integer value.
        /// </summary>
        /// <param name="floatingPointString">Floating point string.</param>
        /// <param name="requiredDecimals">Number of decimal places that this string should be formatted with.</param>
        /// <returns>The string with exactly the required number of decimal places.</returns>
        private static string FloatingPointStringIntoString(string floatingPointString, int requiredDecimals)
        {
            string res = floatingPointString;
            // The current culture's decimal separator is searched for, matching the culture used
            // to produce the string.
            string separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            int decimalPointStartIndex = res.IndexOf(separator, StringComparison.Ordinal);
            if (decimalPointStartIndex < 0)
            {
                return res = res + separator + new string('0', requiredDecimals);
            }

            int decimalCount = res.Length - decimalPointStartIndex - separator.Length;
            if (decimalCount < requiredDecimals)
            {
                return res = res + new string('0', requiredDecimals - decimalCount);
            }

            // Cuts off extra digits without rounding; callers round first, so this normally only
            // trims to length.
            return res.Substring(0, decimalPointStartIndex + requiredDecimals + separator.Length);
        }
        #endregion
    }
}
