/*
 * Exception for an XML root element whose name differs from the expected one. The XElement
 * overloads take the actual name from the element's local name, which drops any namespace, and
 * pass the element itself as the IXmlLineInfo. They then funnel into the string-based
 * constructors, which format the expected name, actual name, position and optional filename. An
 * element reports line and column 0 unless its document was loaded with line information kept.
 */
using System;
using System.Xml;
using System.Xml.Linq;


namespace LORVIVIO.Base.Metadata.Exceptions
{
    /// <summary>
    /// 
    /// </summary>
    public class LoadingRootElementIncorrectNameException : Exception
    {
        private const string ExMessage = "Incorrect root elemented defined";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rootElementName"></param>
        public LoadingRootElementIncorrectNameException(string rootElementName)
            : base("Incorrect root elemented defined - " + rootElementName)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="expectedName"></param>
        /// <param name="rootElement"></param>
        public LoadingRootElementIncorrectNameException(string expectedName, XElement rootElement)
            : this(expectedName, rootElement.Name.LocalName, rootElement)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="expectedName"></param>
        /// <param name="rootElement"></param>
        /// <param name="filename"></param>
        public LoadingRootElementIncorrectNameException(string expectedName, XElement rootElement, string filename)
            : this(expectedName, rootElement.Name.LocalName, rootElement, filename)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="expectedName"></param>
        /// <param name="actualName"></param>
        /// <param name="lineInfo"></param>
        public LoadingRootElementIncorrectNameException(string expectedName, string actualName, IXmlLineInfo lineInfo)
            : base(String.Format("{0} - Expected:'{1}', Actual:'{2}' on Line: {3} Column: {4}", ExMessage, expectedName, actualName, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="expectedName"></param>
        /// <param name="actualName"></param>
        /// <param name="lineInfo"></param>
        /// <param name="filename"></param>
        public LoadingRootElementIncorrectNameException(string expectedName, string actualName, IXmlLineInfo lineInfo, string filename)
            : base(String.Format("{0} - Expected:'{1}', Actual:'{2}' at '{3}' Line: {4} Column: {5}", ExMessage, expectedName, actualName, filename, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }
    }
}
