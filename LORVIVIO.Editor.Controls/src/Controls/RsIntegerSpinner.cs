using System;
using System.Globalization;
using System.Windows;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A spinner control for whole numbers.
    /// </summary>
    public class RsIntegerSpinner : RsSpinnerBase<long, long>
    {
        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsIntegerSpinner"/> class.
        /// </summary>
        static RsIntegerSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RsIntegerSpinner),
                new FrameworkPropertyMetadata(typeof(RsIntegerSpinner)));
            OverrideDefaultMetadata(typeof(RsIntegerSpinner), long.MinValue, long.MaxValue, 1);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsIntegerSpinner"/> class.
        /// </summary>
        public RsIntegerSpinner()
        {
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the message shown when the typed text is not a valid value; {0} is the text
        /// and {1} the current value.
        /// </summary>
        protected override string ValueConversionErrorMessage
        {
            get { return StringTable.IntegerSpinnerErrMsg; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Converts a range value to a value; they are the same type.
        /// </summary>
        protected override long ConvertRangeToValue(long range)
        {
            return range;
        }

        /// <summary>
        /// Converts the value to its text using <see cref="RsSpinnerBase{TValue, TRange}.TextFormat"/>.
        /// </summary>
        protected override string ConvertValueToString(long value)
        {
            return value.ToString(this.TextFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Determines whether the value is less than the range value.
        /// </summary>
        protected override bool IsLessThan(long value, long range)
        {
            return value < range;
        }

        /// <summary>
        /// Determines whether the value is greater than the range value.
        /// </summary>
        protected override bool IsGreaterThan(long value, long range)
        {
            return value > range;
        }

        /// <summary>
        /// Gets the largest value of the type.
        /// </summary>
        protected override long GetTypeMaxValue()
        {
            return long.MaxValue;
        }

        /// <summary>
        /// Gets the smallest value of the type.
        /// </summary>
        protected override long GetTypeMinValue()
        {
            return long.MinValue;
        }

        /// <summary>
        /// Takes one step off the value.
        /// </summary>
        protected override long GetDecrementedValue(long inputValue, long stepValue)
        {
            return checked(inputValue - stepValue);
        }

        /// <summary>
        /// Adds one step to the value.
        /// </summary>
        protected override long GetIncrementedValue(long inputValue, long stepValue)
        {
            return checked(inputValue + stepValue);
        }

        /// <summary>
        /// Parses typed text, written with the invariant culture, into a value.
        /// </summary>
        protected override long ConvertStringToValue(string text)
        {
            return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsIntegerSpinner {Class}
} // LORVIVIO.Editor.Controls {Namespace}
