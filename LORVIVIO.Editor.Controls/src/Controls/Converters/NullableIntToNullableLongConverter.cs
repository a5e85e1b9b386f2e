using System;
using System.Windows.Data;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    public class NullableIntToNullableLongConverter : IValueConverter
    {
        #region IValueConverter Implementation
        public object Convert(object value, Type targetType, object param, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // value must be a boxed int exactly; a non-null int? boxes as a plain int, but a boxed
            // long throws InvalidCastException.
            return (long)(int)value;
        }

        public object ConvertBack(object value, Type targetType, object param, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // value may be a boxed long or int; it is converted to an int for the source.
            return System.Convert.ToInt32(value, culture);
        }
        #endregion // IValueConverter Implementation
    }
}
