/*
 * Exception for a value whose text could not be parsed into its type while loading. The message is
 * a prefix and the type name, optionally followed by the XML line and column and then the
 * filename. Any lineInfo passed in must be non-null.
 */
using System;
using System.Xml;

namespace LORVIVIO.Base.Metadata.Exceptions
{
    /// <summary>
    /// 
    /// </summary>
    public class LoadingTypeParseException : Exception
    {
        private const string ExMessage = "Parsing error for value";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="typeName"></param>
        public LoadingTypeParseException(string typeName)
            : base("Parsing error for value : " + typeName)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="lineInfo"></param>
        public LoadingTypeParseException(string typeName, IXmlLineInfo lineInfo)
            : base(String.Format("{0} : {1} on Line: {2} Column: {3}", ExMessage, typeName, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="lineInfo"></param>
        /// <param name="filename"></param>
        public LoadingTypeParseException(string typeName, IXmlLineInfo lineInfo, string filename)
            : base(String.Format("{0} : {1} at '{2}' Line: {3} Column: {4}", ExMessage, typeName, filename, lineInfo.LineNumber, lineInfo.LinePosition))
        {
        }
    }
}
