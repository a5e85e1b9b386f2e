/*
 * Supplies the value-side operations of a nullable spinner for numeric struct types whose range
 * type and value type are the same T, so range bounds pass through unchanged as values. Formatting
 * and parsing use the invariant culture, comparisons use CompareTo, and stepping converts both
 * operands to decimal, adds or subtracts, and converts the result back to T.
 */
using System;
using System.Globalization;

namespace LORVIVIO.Editor.Controls
{
    public abstract class RsNullableNumericSpinnerBase<T>
        : RsNullableSpinnerBase<T, T>
        where T : struct, IFormattable, IConvertible, IComparable<T>, IEquatable<T>
    {
        #region Protected Abstract Sealed Methods
        protected sealed override T? ConvertRangeToValue(T range)
        {
            return range;
        } // ConvertRangeToValue
        #endregion // Protected Abstract Sealed Methods

        #region Protected Abstract Methods
        protected override string ConvertNonNullValueToString(T value)
        {
            return value.ToString(this.TextFormat, CultureInfo.InvariantCulture);
        } // ConvertNonNullValueToString

        protected override bool IsNonNullValueGreaterThan(T value, T range)
        {
            return value.CompareTo(range) > 0;
        } // IsNonNullValueGreaterThan

        protected override bool IsNonNullValueLessThan(T value, T range)
        {
            return value.CompareTo(range) < 0;
        } // IsNonNullValueLessThan

        /// <summary>
        /// Parsing uses Convert.ChangeType with the invariant culture, so the decimal separator is
        /// always '.' whatever the user's culture; text that cannot be parsed or does not fit in T
        /// throws rather than yielding null.
        /// </summary>
        protected override T? ConvertStringToValue(string text)
        {
            return (T?)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        } // ConvertStringToValue

        /// <summary>
        /// An empty value steps down to Minimum, while GetIncrementedValue steps an empty value up
        /// to Maximum.
        /// </summary>
        protected override T? GetDecrementedValue(T? inputValue, T stepValue)
        {
            if (!inputValue.HasValue)
            {
                return ConvertRangeToValue(this.Minimum);
            }

            // Going through decimal lets one code path serve every numeric T; for sbyte, -128 - 1
            // gives -129, which does not fit, so ChangeType throws OverflowException.
            return (T?)Convert.ChangeType(Convert.ToDecimal(inputValue.Value) - Convert.ToDecimal(stepValue), typeof(T));
        } // GetDecrementedValue

        protected override T? GetIncrementedValue(T? inputValue, T stepValue)
        {
            if (!inputValue.HasValue)
            {
                return ConvertRangeToValue(this.Maximum);
            }

            // Likewise for sbyte, 127 + 1 gives 128, and the conversion back to T throws
            // OverflowException.
            return (T?)Convert.ChangeType(Convert.ToDecimal(inputValue.Value) + Convert.ToDecimal(stepValue), typeof(T));
        } // GetIncrementedValue
        #endregion // Protected Abstract Methods
    } // RsNullableNumericSpinnerBase
} // LORVIVIO.Editor.Controls
