using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.Bugstar
{

    /// <summary>
    /// An exception thrown to indicate an error with a BugBuilder instance or while constructing
    /// a bug with a BugBugilder.
    /// </summary>
    public class BugBuilderException : Exception
    {
        /// <summary>
        /// Standard exception constructor set, so the type can be created with or without a message
        /// and an inner cause.
        /// </summary>
        public BugBuilderException()
        {
        }

        public BugBuilderException(string message)
            : base(message)
        {
        }

        public BugBuilderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed for the exception to be rebuilt when deserialised across a serialisation
        /// boundary.
        /// </summary>
        public BugBuilderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

} // namespace LORVIVIO.Interop.Bugstar
