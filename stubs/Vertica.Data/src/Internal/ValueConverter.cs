// Stands in for part of Vertica.Data.Internal.ADO.Net of Vertica's ADO.NET driver: the value
// conversions its data reader makes between the column's type and the one a caller reads.
using System;
using System.Globalization;

namespace Vertica.Data.Internal.ADO.Net
{
    /// <summary>
    /// Converts a column value to the type a reader's Get method returns.
    /// </summary>
    public static class ValueConverter
    {
        /// <summary>
        /// Converts the value; an interval read as a TimeSpan and other values through
        /// <see cref="Convert.ChangeType(object, Type, IFormatProvider)"/>. A null column throws,
        /// as a typed read of a null column does.
        /// </summary>
        public static T To<T>(Object value)
        {
            if (value == null || value is DBNull)
                throw new InvalidCastException("The column value is null.");
            if (value is T)
                return (T)value;
            if (typeof(T) == typeof(TimeSpan) && value is IConvertible)
                return (T)(Object)TimeSpan.FromSeconds(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
