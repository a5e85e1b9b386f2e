using System;
using System.Globalization;
using System.Windows.Media;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Editor.Extensions;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a enum value to a solid brush defined by the DisplayColorAttribute 
    /// attribute.
    /// </summary>
    public class EnumValueToSolidBrushConverter : ValueConverter<Enum, SolidColorBrush>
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
        protected override SolidColorBrush Convert(Enum value, Object param, CultureInfo culture)
        {
            // A null enum and a member without DisplayColorAttribute both give a null brush.
            DisplayColorAttribute attribute =
                value?.GetAttributeOfType<DisplayColorAttribute>();
            if (attribute == null)
            {
                return null;
            }

            Color color = Color.FromArgb(attribute.A, attribute.R, attribute.G, attribute.B);
            SolidColorBrush brush = new SolidColorBrush(color);

            // Freezing makes the brush immutable, so it can be shared across threads and needs no
            // change tracking.
            brush.Freeze();
            return brush;
        }
        #endregion // Methods

    } // EnumValueToSolidBrushConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
