using System;
using System.Xml;
using System.Text.RegularExpressions;

namespace LORVIVIO.Base.Xml
{
    /// <summary>
    /// XML escaping and cleaning helpers.
    /// </summary>
    public class Utils
    {
        #region Constants
        
        /// <summary>
        /// Characters that can't be encoded into XML
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_invalidXmlCharsRegex = 
            new Regex(@"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]", RegexOptions.Compiled);

        #endregion // Constants
        #region Static Methods
        /// <summary>
        /// Escapes a string for use as XML text.
        /// </summary>
        /// <param name="unescaped"></param>
        /// <returns></returns>
        public static String XmlEscape(String unescaped)
        {
            try
            {
                if (String.IsNullOrEmpty(unescaped))
                    return unescaped;

                // Setting InnerText and reading InnerXml lets the XML DOM do the escaping, e.g.
                // "a<b" becomes "a&lt;b".
                XmlDocument doc = new XmlDocument();
                XmlNode node = doc.CreateElement("root");
                node.InnerText = unescaped;
                return node.InnerXml;
            }
            catch (System.Xml.XmlException)
            {
                return unescaped;
            }
        }

        /// <summary>
        /// Unescapes XML text into a plain string.
        /// </summary>
        /// <param name="escaped"></param>
        /// <returns></returns>
        public static String XmlUnescape(String escaped)
        {
            try
            {
                if (String.IsNullOrEmpty(escaped))
                    return escaped;

                XmlDocument doc = new XmlDocument();
                XmlNode node = doc.CreateElement("root");
                // The input is parsed as an XML fragment; if it is not well formed the original
                // text is returned unchanged.
                node.InnerXml = escaped;
                return node.InnerText;
            }
            catch (System.Xml.XmlException)
            {
                return escaped;
            }
        }

        /// <summary>
        /// Replaces the predefined XML entities with their characters.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        [Obsolete("Use XmlEscape instead.")]
        public static String UnescapeXml(String s)
        {
            if (String.IsNullOrEmpty(s))
                return (s);

            String unxml = s;
            unxml = unxml.Replace("&apos;", "'");
            unxml = unxml.Replace("&quot;", "\"");
            unxml = unxml.Replace("&gt;", ">");
            unxml = unxml.Replace("&lt;", "<");
            // The ampersand entity is replaced last so "&amp;lt;" becomes "&lt;" rather than "<".
            unxml = unxml.Replace("&amp;", "&");

            return (unxml);
        }

        /// <summary>
        /// Removes any unusual unicode characters that can't be encoded into XML
        /// </summary>
        public static String StripIllegalXMLChars(String xml)
        {
            if(xml == null)
            {
                return null;
            }

            // The pattern removes lone surrogates, control characters other than tab, newline and
            // carriage return, and the noncharacters FEFF, FFFE and FFFF.
            return s_invalidXmlCharsRegex.Replace(xml, "");
        }
        #endregion // Static Methods
    } // Utils
} // LORVIVIO.Base.Xml namespace
