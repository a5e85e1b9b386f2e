/*
 * Maps an enum value to the name in its FieldDisplayNameAttribute. It falls back to the value's
 * own ToString text when the attribute is missing, and to an empty string for null.
 */
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Extensions;
using System;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    public class EnumValueToDisplayNameConverter : ValueConverter<Enum, String>
    {
        #region Methods
        protected override String Convert(Enum value, Object param, CultureInfo culture)
        {
            if (value == null)
                return String.Empty;

            FieldDisplayNameAttribute name = value.GetAttributeOfType<FieldDisplayNameAttribute>();
            if (name == null)
                return value.ToString();

            return name.DisplayName;
        }
        #endregion
    }
}
