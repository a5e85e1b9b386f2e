/*
 * Defines an exception type whose four constructors each pass their arguments straight to the
 * matching base Exception constructor, adding no fields or behaviour of its own.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// The constructor taking SerializationInfo and StreamingContext supports rebuilding an
    /// instance through formatter-based serialization. Because the class adds no fields, the base
    /// constructor restores all of its state.
    /// </summary>
    public class AttachmentBuilderException : Exception
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public AttachmentBuilderException()
            : base()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttachmentBuilderException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttachmentBuilderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttachmentBuilderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Interop.Bugstar namespace
