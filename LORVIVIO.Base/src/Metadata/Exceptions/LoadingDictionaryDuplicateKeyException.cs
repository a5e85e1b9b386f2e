/*
 * Exception for a duplicate key met while loading. Its message is a fixed prefix and the key,
 * optionally followed by the XML line and column and then the filename. Any lineInfo passed in
 * must be non-null, because its LineNumber and LinePosition are read while the base message is
 * built.
 */
using System;
using System.Xml;


namespace LORVIVIO.Base.Metadata.Exceptions
{
    /// <summary>
    /// 
    /// </summary>
    public class LoadingDictionaryDuplicateKeyException : Exception
    {
        private const string ExMessage = "Duplicate key only first occurence was loaded";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="duplicateKey"></param>
        public LoadingDictionaryDuplicateKeyException(object duplicateKey)
            : base(String.Format("{0} : {1}", ExMessage, duplicateKey))
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="duplicateKey"></param>
        /// <param name="lineInfo"></param>
        public LoadingDictionaryDuplicateKeyException(object duplicateKey, IXmlLineInfo lineInfo)
            : base(String.Format("{0} : {1} on Line: {2} Column: {3}", ExMessage, duplicateKey, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="duplicateKey"></param>
        /// <param name="lineInfo"></param>
        /// <param name="filename"></param>
        public LoadingDictionaryDuplicateKeyException(object duplicateKey, IXmlLineInfo lineInfo, string filename)
            : base(String.Format("{0} : {1} at '{2}' Line: {3} Column: {4}", ExMessage, duplicateKey, filename, lineInfo.LineNumber, lineInfo.LinePosition))
        {

        }
    }
}
