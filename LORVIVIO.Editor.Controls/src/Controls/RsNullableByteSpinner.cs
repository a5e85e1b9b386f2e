using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls
{
    public class RsNullableByteSpinner : RsNullableNumericSpinnerBase<sbyte>
    {
        #region Constructors
        /// <summary>
        /// Initializes the <see cref="RsNullableByteSpinner"/> class.
        /// </summary>
        static RsNullableByteSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RsNullableByteSpinner),
                new System.Windows.FrameworkPropertyMetadata(typeof(RsNullableByteSpinner)));
            // Sets the default range to the full sbyte span, -128 to 127.
            OverrideDefaultMetadata(typeof(RsNullableByteSpinner), sbyte.MinValue, sbyte.MaxValue, 1);
        } // RsNullableByteSpinner

        /// <summary>
        /// Initializes a new instance of the <see cref="RsNullableByteSpinner"/> class.
        /// </summary>
        public RsNullableByteSpinner()
        {
        } // RsNullableByteSpinner
        #endregion // Constructors

        #region Protected Override Methods
        /// <summary>
        /// Gets the value to use when raising the <see cref="ValueConversionError"/> event.
        /// </summary>
        protected override string ValueConversionErrorMessage
        {
            get { return StringTable.NullableByteSpinnerErrMsg; }
        } // ValueConversionErrorMessage

        /// <summary>
        /// Returns the max value for this spinner as the <see cref="sbyte"/> maxvalue constant. This field is constant
        /// </summary>
        protected override sbyte? GetTypeMaxValue()
        {
            return sbyte.MaxValue;
        } // GetTypeMaxValue


        /// <summary>
        /// Returns the min value for this spinner as the <see cref="sbyte"/> min value constant. This is constant
        /// </summary>
        protected override sbyte? GetTypeMinValue()
        {
            return sbyte.MinValue;
        } // GetTypeMinValue
        #endregion // Protected Override Methods
    } // RsNullableByteSpinner
} // LORVIVIO.Editor.Controls
