using System;
using System.Globalization;
using LORVIVIO.Base;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Represents a converter that converts the a data size object into a string using the
    /// specified units.
    /// </summary>
    public class DataSizeUnitsConverter : ValueConverter<DataSize, DataSizeUnits, string>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target
        /// type.
        /// </summary>
        /// <param name="value">The value to be converter.</param>
        /// <param name="option">The data size unit to use when creating the string.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        protected override String Convert(DataSize value, DataSizeUnits option, Object parameter, CultureInfo culture)
        {
            // A null DataSize gives a null string instead of throwing. Formatting is left to
            // DataSize with the chosen unit; the parameter and culture are not used.
            return value?.ToString(option);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Converters.DataSizeUnitsConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
