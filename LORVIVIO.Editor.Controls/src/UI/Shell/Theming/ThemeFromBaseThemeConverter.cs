/*
 * Converts strings to Theme objects for Theme's TypeConverter attribute. A string is parsed as a
 * BaseTheme name and mapped to the LightTheme or DarkTheme of the UIEnvironment returned by
 * EnsureEnvironment. Null, non-string values and names that do not map to either theme throw.
 * Converting a Theme back to any type is not offered.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public class ThemeFromBaseThemeConverter : TypeConverter
    {
        public ThemeFromBaseThemeConverter()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Only conversion from a string is supported, never back to another type.
            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // GetConvertFromException builds a NotSupportedException describing the value.
            if (value == null || !CanConvertFrom(value.GetType()))
            {
                throw GetConvertFromException(value);
            }

            // Enum.TryParse is case-sensitive here, so "Dark" maps to the dark theme but "dark"
            // does not. It also accepts numeric strings, so a number that names a Light or Dark
            // value maps too, while any other parsed value falls through to the throw below.
            if (value is string source && Enum.TryParse(source, out Media.BaseTheme theme))
            {
                switch (theme)
                {
                    case Media.BaseTheme.Light:
                        return UIEnvironment.EnsureEnvironment().LightTheme;
                    case Media.BaseTheme.Dark:
                        return UIEnvironment.EnsureEnvironment().DarkTheme;
                }
            }

            throw GetConvertFromException(value);
        }
    }
}
