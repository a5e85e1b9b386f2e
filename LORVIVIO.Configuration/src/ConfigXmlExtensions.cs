using System;
using System.Xml.Linq;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// XElement helpers for the configuration readers.
    /// </summary>
    internal static class ConfigXmlExtensions
    {
        /// <summary>
        /// The named child element; a missing element throws ConfigurationFormatException.
        /// </summary>
        public static XElement ElementChecked(this XElement xmlElem, XName name)
        {
            XElement child = xmlElem.Element(name);
            if (null == child)
                throw new ConfigurationFormatException(String.Format("Missing '{0}' element under '{1}'.", name, xmlElem.Name));
            return (child);
        }
    } // ConfigXmlExtensions
} // LORVIVIO.Configuration namespace
