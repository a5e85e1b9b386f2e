using System;
using System.Xml.Linq;
using System.Globalization;

namespace LORVIVIO.Configuration.Implementation
{

    /// <summary>
    /// IConfig-based class. [abstract]
    /// </summary>
    internal abstract class ConfigBase
    {
        #region Protected Methods
        /// <summary>
        /// Obtain a string value element if the attribute exists on the element.
        /// Leaves target value unmodified if not found. Changes only if value.
        /// Non-empty.
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="attr"></param>
        /// <param name="value"></param>
        protected void GetAttrValue(XElement xmlElem, String attr, ref String value)
        {
            // A missing or empty attribute leaves value untouched. Whitespace-only text counts as
            // non-empty and becomes "" after Trim; " a " becomes "a".
            XAttribute xmlAttr = xmlElem.Attribute(attr);
            if (null != xmlAttr && !String.IsNullOrEmpty(xmlAttr.Value))
            {
                value = xmlAttr.Value.Trim();
            }
        }

        /// <summary>
        /// thows a configuration error if the element can not be read.
        /// </summary>
        protected T ReadAttribute<T>(XElement elem, string attr)
        {
            if (elem.Attribute(attr) == null)
            {
                throw new ConfigurationException(string.Format(
                    "Unable to read the '{0}' attribute under the '{1}' element.", attr, elem.Name));
            }

            // Convert.ChangeType uses the invariant culture. Text that cannot convert throws its own
            // exception, not a ConfigurationException.
            return (T)Convert.ChangeType(elem.Attribute(attr).Value, typeof(T), CultureInfo.InvariantCulture);
        }
        #endregion // Protected Methods
    }

} // LORVIVIO.Configuration.Implementation namespace
