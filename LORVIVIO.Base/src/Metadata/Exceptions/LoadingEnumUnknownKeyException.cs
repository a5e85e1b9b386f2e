/*
 * Exception for an enum name that could not be matched while loading. Its message is a prefix and
 * the name, optionally followed by the XML line and column and then the filename. Any lineInfo
 * passed in must be non-null, since its members are read while the message is formatted.
 */
using System;
using System.Xml;


namespace LORVIVIO.Base.Metadata.Exceptions
{
    /// <summary>
    /// 
    /// </summary>
    public class LoadingEnumUnknownKeyException : Exception
    {
        /// <summary>
        /// Prefix for the two position-aware constructors; the single-argument constructor writes
        /// the same text inline, so both must change together to keep messages alike.
        /// </summary>
        private const string ExMessage = "Unkown enum value";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="unknownEnum"></param>
        public LoadingEnumUnknownKeyException(string unknownEnum)
            : base("Unkown enum value : " + unknownEnum)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="unknownEnum"></param>
        /// <param name="lineInfo"></param>
        public LoadingEnumUnknownKeyException(string unknownEnum, IXmlLineInfo lineInfo)
            : base(String.Format("{0} : {1} on Line: {2} Column: {3}", ExMessage, unknownEnum, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="unknownEnum"></param>
        /// <param name="lineInfo"></param>
        /// <param name="filename"></param>
        public LoadingEnumUnknownKeyException(string unknownEnum, IXmlLineInfo lineInfo, string filename)
            : base(String.Format("{0} : {1} at '{2}' Line: {3} Column: {4}", ExMessage, unknownEnum, filename, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }
    }
}
