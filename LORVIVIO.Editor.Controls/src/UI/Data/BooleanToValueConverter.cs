using System;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a value converter that can be used to convert between a <see cref="Boolean"/> and
    /// another type.
    /// </summary>
    /// <typeparam name="T">
    /// The value type that the boolean value will be converted to and from.
    /// </typeparam>
    public abstract class BooleanToValueConverter<T> : BindingConverter<Boolean, T>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanToValueConverter{T}"/> class.
        /// </summary>
        protected BooleanToValueConverter()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the value that is used when a false is passed to the converter.
        /// </summary>
        /// <value>
        /// The value that will be returned by the converter when a false value is provided; the
        /// default value is the default value of the type.
        /// </value>
        public T FalseValue { get; set; }

        /// <summary>
        /// Gets or sets the value that is used when a true is passed to the converter.
        /// </summary>
        /// <value>
        /// The value that will be returned by the converter when a true value is provided; the
        /// default value is the default value of the type.
        /// </value>
        public T TrueValue { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Converts the supplied value to the <see cref="T"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the supplied top a <see cref="T"/> value.
        /// </returns>
        protected override T ConvertOverride(Boolean value)
        {
            // Any false maps to FalseValue and any true maps to TrueValue. If neither is set, both
            // results are default(T), for example null for a reference type.
            return value == false ? this.FalseValue : this.TrueValue;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.BooleanToValueConverter{T} {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
