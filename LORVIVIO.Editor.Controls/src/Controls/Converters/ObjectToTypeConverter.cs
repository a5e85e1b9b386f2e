using System;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from an object to its corresponding Type
    /// </summary>
    public class ObjectToTypeConverter : ValueConverter<Object, Type>
    {
        #region Methods

        /// <summary>
        /// Converts to Type
        /// </summary>
        /// <param name="value"></param>
        /// <param name="param"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        protected override Type Convert(Object value, Object param,
            System.Globalization.CultureInfo culture)
        {
            // Gives the runtime type, so a derived instance reports its own class and a boxed enum
            // its enum type; null gives null.
            return value != null ? value.GetType() : null;
        }
        #endregion // Methods

    } // LORVIVIO.Editor.Controls.Converters.ObjectToTypeConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
