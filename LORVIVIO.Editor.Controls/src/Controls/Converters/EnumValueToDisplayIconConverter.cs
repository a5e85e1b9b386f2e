using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Editor.Extensions;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a enum value to a icon defined by the DisplayIconAttribute attribute.
    /// </summary>
    public class EnumValueToDisplayIconConverter : ValueConverter<Enum, BitmapSource>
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
        protected override BitmapSource Convert(Enum value, Object param, CultureInfo culture)
        {
            // A null enum gives no icon, so a bound Image shows nothing.
            if (value == null)
            {
                return null;
            }

            LORVIVIO.Base.Attributes.DisplayIconAttribute attribute =
                value.GetAttributeOfType<LORVIVIO.Base.Attributes.DisplayIconAttribute>();
            // A member without DisplayIconAttribute also gives null rather than a placeholder
            // image.
            if (attribute == null)
            {
                return null;
            }

            return attribute.GetIcon();
        }
        #endregion // Methods
    } // EnumValueToDisplayIconConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
