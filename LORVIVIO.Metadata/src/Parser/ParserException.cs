using System;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Raised when metadata cannot be read or written against its definitions.
    /// </summary>
    public class ParserException : Exception
    {
        public ParserException(String message)
            : base(message)
        {
        }

        public ParserException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    } // ParserException

} // LORVIVIO.Metadata.Parser namespace
