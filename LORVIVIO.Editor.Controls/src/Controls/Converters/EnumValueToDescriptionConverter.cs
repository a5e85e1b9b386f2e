using System;
using System.ComponentModel;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a enum value to the description defined for it by the
    /// DescriptionAttribute attribute.
    /// </summary>
    public class EnumValueToDescriptionConverter : ValueConverter<Enum, String>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts a given value to the specified type.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        protected override String Convert(Enum value, Object param, CultureInfo culture)
        {
            // A null enum gives null text.
            if (value == null)
            {
                return null;
            }

            DescriptionAttribute attribute =
                LORVIVIO.Base.Extensions.EnumExtensions.GetAttributeOfType<DescriptionAttribute>(value);
            // A member without DescriptionAttribute gives null, not its name;
            // EnumValueToDisplayNameConverter falls back to the name instead.
            if (attribute == null)
            {
                return null;
            }

            return attribute.Description;
        }
        #endregion // Methods
    } // EnumValueToDescriptionConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
