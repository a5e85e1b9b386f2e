using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Linq;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// Typed reads of XML configuration elements.
    /// </summary>
    public static class XElementExtensions
    {
        #region Extensions
        /// <summary>
        /// Value of the named child element; default(T) when the element or the child is missing.
        /// </summary>
        public static T GetSubElementValue<T>(this XElement element, String name)
        {
            return GetSubElementValue(element, name, default(T));
        }

        /// <summary>
        /// Value of the named child element, converted to T (invariant culture); the default when
        /// the element or the child is missing.
        /// </summary>
        /// <exception cref="FormatException">If the value cannot be converted to T.</exception>
        public static T GetSubElementValue<T>(this XElement element, String name, T defaultValue)
        {
            XElement child = (element == null) ? null : element.Element(name);
            return (child == null) ? defaultValue : Convert<T>(child.Value, name);
        }

        /// <summary>
        /// Value of the named attribute, converted to T (invariant culture); the default when the
        /// element or the attribute is missing.
        /// </summary>
        /// <exception cref="FormatException">If the value cannot be converted to T.</exception>
        public static T GetAttributeValue<T>(this XElement element, String name, T defaultValue)
        {
            XAttribute attribute = (element == null) ? null : element.Attribute(name);
            return (attribute == null) ? defaultValue : Convert<T>(attribute.Value, name);
        }
        #endregion // Extensions

        #region Private Methods
        /// <summary>
        /// Converts the text to T through T's type converter; text is returned as it is, other
        /// types are read from the trimmed text.
        /// </summary>
        private static T Convert<T>(String value, String name)
        {
            if (typeof(T) == typeof(String) || typeof(T) == typeof(Object))
                return (T)(Object)value;

            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                return (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, value.Trim());
            }
            catch (Exception ex) when (!(ex is FormatException))
            {
                throw new FormatException(String.Format("'{0}' value '{1}' is not a valid {2}.", name, value, typeof(T).Name), ex);
            }
        }
        #endregion // Private Methods
    }
}
