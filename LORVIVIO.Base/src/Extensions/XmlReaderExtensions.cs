using System;
using System.Threading.Tasks;
using System.Xml;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// System.Xml.XmlReader extension methods.
    /// </summary>
    public static class XmlReaderExtensions
    {
        /// <summary>
        /// Checks that the current element has the specified local name and namespace, then
        /// reads its text content asynchronously and moves past it. The reader must have been
        /// created with asynchronous methods enabled.
        /// </summary>
        public static async Task<String> ReadElementContentAsStringAsync(this XmlReader reader, String localName, String namespaceURI)
        {
            await reader.MoveToContentAsync().ConfigureAwait(false);
            if (reader.NodeType != XmlNodeType.Element || reader.LocalName != localName || reader.NamespaceURI != namespaceURI)
            {
                throw new XmlException(String.Format("Element '{0}' was expected but '{1}' was found.", localName, reader.LocalName));
            }

            return await reader.ReadElementContentAsStringAsync().ConfigureAwait(false);
        }
    }
} // LORVIVIO.Base.Extensions namespace
