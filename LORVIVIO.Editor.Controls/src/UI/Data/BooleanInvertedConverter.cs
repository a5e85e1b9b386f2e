using System;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a booleen inverted converter that can be used to convert between two bool values
    /// by inverting their result.
    /// </summary>
    public class BooleanInvertedConverter : BindingConverter<Boolean, Boolean>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanInvertedConverter"/> class.
        /// </summary>
        public BooleanInvertedConverter()
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Converts back the supplied value to the <see cref="bool"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameter.
        /// </returns>
        protected override bool ConvertBackOverride(bool value)
        {
            // Inverting is its own reverse, so a two-way binding round-trips: true gives false and
            // back gives true.
            return Invert(value);
        }

        /// <summary>
        /// Converts the supplied value to the <see cref="bool"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameter.
        /// </returns>
        protected override bool ConvertOverride(bool value)
        {
            return Invert(value);
        }

        private bool Invert(object value)
        {
            // A non-bool input would give false, but the base class has already ensured a bool
            // arrives here.
            if (value is bool boolValue)
            {
                return !boolValue;
            }

            return false;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.BooleanInvertedConverter {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
