/*
 * Exception for a pointer type name that could not be resolved while loading. Its message is a
 * prefix and the name, optionally with the XML position and then the filename; a passed lineInfo
 * must be non-null because it is read while the message is built.
 */
using System;
using System.Xml;


namespace LORVIVIO.Base.Metadata.Exceptions
{
    /// <summary>
    /// 
    /// </summary>
    public class LoadingPointerTypeUnknownException : Exception
    {
        private const string ExMessage = "Unknown pointer value";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="unknownType"></param>
        public LoadingPointerTypeUnknownException(string unknownType)
            : base("Unknown pointer value : " + unknownType)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="unknownType"></param>
        /// <param name="lineInfo"></param>
        public LoadingPointerTypeUnknownException(string unknownType, IXmlLineInfo lineInfo)
            : base(String.Format("{0} : {1} on Line: {2} Column: {3}", ExMessage, unknownType, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="unknownType"></param>
        /// <param name="lineInfo"></param>
        /// <param name="filename"></param>
        public LoadingPointerTypeUnknownException(string unknownType, IXmlLineInfo lineInfo, string filename)
            : base(String.Format("{0} : {1} at '{2}' Line: {3} Column: {4}", ExMessage, unknownType, filename, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }
    }
}
