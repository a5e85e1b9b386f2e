using System;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="XElement"/>.
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// Gets the value of the named attribute; when the element has no such attribute the
        /// value is defaultValue and the result is false.
        /// </summary>
        public static bool TryGetAttributeValue(this XElement element, XName name, out String value, String defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute == null)
            {
                value = defaultValue;
                return false;
            }
            value = attribute.Value;
            return true;
        }
    }
}
