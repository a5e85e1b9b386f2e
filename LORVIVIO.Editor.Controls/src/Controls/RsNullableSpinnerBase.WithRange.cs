using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides a base class for spinners whose value can be empty (null). Comparisons and
    /// text conversion of an empty value are handled here; derived classes handle the non-null
    /// values.
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of the value when it is not empty.
    /// </typeparam>
    /// <typeparam name="TRange">
    /// The type of the minimum, maximum and step.
    /// </typeparam>
    public abstract class RsNullableSpinnerBase<TValue, TRange> : RsSpinnerBase<TValue?, TRange>
        where TValue : struct
        where TRange : IFormattable, IComparable<TRange>, IEquatable<TRange>
    {
        #region Methods
        /// <summary>
        /// Converts the value to its text; an empty value gives null.
        /// </summary>
        protected sealed override string ConvertValueToString(TValue? value)
        {
            return value.HasValue ? this.ConvertNonNullValueToString(value.Value) : null;
        }

        /// <summary>
        /// Determines whether the value is greater than the range value; an empty value never
        /// is.
        /// </summary>
        protected sealed override bool IsGreaterThan(TValue? value, TRange range)
        {
            return value.HasValue && this.IsNonNullValueGreaterThan(value.Value, range);
        }

        /// <summary>
        /// Determines whether the value is less than the range value; an empty value never is.
        /// </summary>
        protected sealed override bool IsLessThan(TValue? value, TRange range)
        {
            return value.HasValue && this.IsNonNullValueLessThan(value.Value, range);
        }

        /// <summary>
        /// When overridden in a derived class, converts a non-empty value to its text.
        /// </summary>
        /// <param name="value">
        /// The value to convert.
        /// </param>
        /// <returns>
        /// The text of the value.
        /// </returns>
        protected abstract string ConvertNonNullValueToString(TValue value);

        /// <summary>
        /// When overridden in a derived class, determines whether a non-empty value is greater
        /// than the range value.
        /// </summary>
        /// <param name="value">
        /// The value to compare.
        /// </param>
        /// <param name="range">
        /// The range value to compare against.
        /// </param>
        /// <returns>
        /// True if the value is greater; otherwise false.
        /// </returns>
        protected abstract bool IsNonNullValueGreaterThan(TValue value, TRange range);

        /// <summary>
        /// When overridden in a derived class, determines whether a non-empty value is less
        /// than the range value.
        /// </summary>
        /// <param name="value">
        /// The value to compare.
        /// </param>
        /// <param name="range">
        /// The range value to compare against.
        /// </param>
        /// <returns>
        /// True if the value is less; otherwise false.
        /// </returns>
        protected abstract bool IsNonNullValueLessThan(TValue value, TRange range);
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsNullableSpinnerBase{TValue, TRange} {Class}
} // LORVIVIO.Editor.Controls {Namespace}
