/*
 * Lets XAML set an icon property from a symbol name. A string is parsed into the Symbol enum and
 * wrapped in a new RsSymbolIcon, and such an icon is written back as its symbol name. Every other
 * source or target type is left to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Converts the name of a <see cref="Symbol"/> written in XAML into an icon element that
    /// shows that symbol, and a symbol icon back into the name.
    /// </summary>
    public class IconElementConverter : TypeConverter
    {
        #region Methods
        /// <inheritdoc />
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <inheritdoc />
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <inheritdoc />
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                // Non-string input goes to the base converter, which raises NotSupportedException
                // for types it cannot handle.
                return base.ConvertFrom(context, culture, value);
            }

            Symbol symbol;
            // Surrounding spaces are dropped and case is ignored, so padded or lower-case names
            // parse. Enum.TryParse also accepts numeric text, so "3" yields the value 3 even when
            // no member has that value.
            if (!Enum.TryParse(text.Trim(), true, out symbol))
            {
                throw new FormatException($"'{text}' does not name a symbol.");
            }

            // A new icon is made on every call; nothing is cached or shared.
            return new RsSymbolIcon { Symbol = symbol };
        }

        /// <inheritdoc />
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            RsSymbolIcon icon = value as RsSymbolIcon;
            // Only an RsSymbolIcon round-trips to its name; other values fall through to the base,
            // which for a string target returns the value's ToString().
            if (destinationType == typeof(string) && icon != null)
            {
                return icon.Symbol.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.IconElementConverter {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
