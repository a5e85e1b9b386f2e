using System;
using System.Globalization;
using System.Windows;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A spinner control for floating point numbers.
    /// </summary>
    public class RsFloatSpinner : RsSpinnerBase<float, float>
    {
        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsFloatSpinner"/> class.
        /// </summary>
        static RsFloatSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RsFloatSpinner),
                new FrameworkPropertyMetadata(typeof(RsFloatSpinner)));
            OverrideDefaultMetadata(typeof(RsFloatSpinner), float.MinValue, float.MaxValue, 1.0f);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsFloatSpinner"/> class.
        /// </summary>
        public RsFloatSpinner()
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
            get { return StringTable.FloatSpinnerErrMsg; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Converts a range value to a value; they are the same type.
        /// </summary>
        protected override float ConvertRangeToValue(float range)
        {
            return range;
        }

        /// <summary>
        /// Converts the value to its text using <see cref="RsSpinnerBase{TValue, TRange}.TextFormat"/>.
        /// </summary>
        protected override string ConvertValueToString(float value)
        {
            return value.ToString(this.TextFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Determines whether the value is less than the range value.
        /// </summary>
        protected override bool IsLessThan(float value, float range)
        {
            return value < range;
        }

        /// <summary>
        /// Determines whether the value is greater than the range value.
        /// </summary>
        protected override bool IsGreaterThan(float value, float range)
        {
            return value > range;
        }

        /// <summary>
        /// Gets the largest value of the type.
        /// </summary>
        protected override float GetTypeMaxValue()
        {
            return float.MaxValue;
        }

        /// <summary>
        /// Gets the smallest value of the type.
        /// </summary>
        protected override float GetTypeMinValue()
        {
            return float.MinValue;
        }

        /// <summary>
        /// Takes one step off the value.
        /// </summary>
        protected override float GetDecrementedValue(float inputValue, float stepValue)
        {
            return inputValue - stepValue;
        }

        /// <summary>
        /// Adds one step to the value.
        /// </summary>
        protected override float GetIncrementedValue(float inputValue, float stepValue)
        {
            return inputValue + stepValue;
        }

        /// <summary>
        /// Parses typed text, written with the invariant culture, into a value.
        /// </summary>
        protected override float ConvertStringToValue(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsFloatSpinner {Class}
} // LORVIVIO.Editor.Controls {Namespace}
