using System;
using System.Globalization;

namespace LORVIVIO.Base.Formatters
{
    /// <summary>
    /// Formator that provides simple significant digit functionality
    /// 
    /// Normal usage:
    /// IFormatProvider significantDigitFormatter = new SignificantDigitFormatter();
    ///
    /// Format usage:
    /// pi = 3.1415
    /// toOne = (String)String.Format(significantDigitFormatter, "{0:S1}", pi);
    /// assert(toOne == "3");
    /// </summary>
    public class SignificantDigitFormatter : IFormatProvider, ICustomFormatter
    {
        #region Public Functions
        /// <summary>
        /// Simple formatting function
        /// </summary>
        /// <param name="format">The string that gives the amount of significant digits we need i.e. "S2"</param>
        /// <param name="arg">The object needing formatting. Must be convertable to double</param>
        /// <param name="formatProvider">The format provider; must be this formatter for formatting to happen.</param>
        /// <returns>The string with the number of significant numbers</returns>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Only formats when this instance is the provider passed in; returning null lets
            // String.Format fall back to the argument's own formatting.
            if (!base.Equals(formatProvider))
            {
                return null;
            }

            if (String.IsNullOrEmpty(format))
            {
                // A null or empty format is treated as one significant digit, so "{0}" behaves
                // like "{0:S1}".
                format = "S1";
            }

            bool doesNotHaveNumber = format.Length == 1;
            bool stringLookslikeItIsSignificantDigitFormat = format.StartsWith("S", StringComparison.OrdinalIgnoreCase);
            // The format must be "S" or "s" followed by digits; a bare "S" or any other letter
            // throws, as the ICustomFormatter contract expects for an unknown specifier.
            if (!stringLookslikeItIsSignificantDigitFormat | doesNotHaveNumber)
            {                
                throw new FormatException("The " + format + " format specifier is invalid.");
            }

            int significantDigits = 0;
            bool couldConvertFormatIntoInt = int.TryParse(format.Substring(1), out significantDigits);
            if (!couldConvertFormatIntoInt)
            {
                throw new FormatException("The " + format + " format specifier is invalid since the significant number part cannot be parsed into an integer");
            }

            // Throws if the argument cannot be converted to double.
            double number = System.Convert.ToDouble(arg);

            // Quickly identify how many numbers are before the decimal place. If the number is
            // bigger than significant digits return just the rounded number with will be bigger
            // than the number passed in.
            string[] numbersDueToPosition = number.ToString(NumberFormatInfo.CurrentInfo).Split(new string[] { NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator }, StringSplitOptions.None);
            // A number whose text has no decimal separator, such as 42 or 1E+20, is returned
            // unrounded whatever the digit count.
            if (numbersDueToPosition.Length == 1)
            {
                return number.ToString(NumberFormatInfo.CurrentInfo);
            }
            else if (numbersDueToPosition[0].Length >= significantDigits)
            {
                // When the integer part already has at least as many characters as requested
                // digits, only the fraction is dropped: 1234.56 with S2 gives "1235", not "1200".
                // A leading minus sign counts as one of those characters.
                return System.Math.Round(number, 0).ToString(NumberFormatInfo.CurrentInfo);
            }
            
            // We can round the number appropriately for the position and return it
            int positionOfDecimal = significantDigits - numbersDueToPosition[0].Length;
            if (number != 0 && System.Math.Abs(number) < 1)
            {
                // Leading zeros after the decimal point are not significant, so they add to the
                // rounding position; Math.Round accepts at most 15 decimal places.
                positionOfDecimal = System.Math.Min(15, significantDigits - (int)System.Math.Floor(System.Math.Log10(System.Math.Abs(number))) - 1);
            }
            return System.Math.Round(number, positionOfDecimal).ToString(NumberFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// Returns this formatter when a custom formatter is requested.
        /// </summary>
        /// <param name="formatType"></param>
        /// <returns></returns>
        public object GetFormat(Type formatType)
        {
            // String.Format asks for ICustomFormatter; any other request returns null so the
            // caller uses its default.
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            return null;
        }
        #endregion
    }
} // LORVIVIO.Base.Formatters namespace
