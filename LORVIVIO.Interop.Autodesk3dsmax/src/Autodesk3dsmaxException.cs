using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Interop.Autodesk3dsmax
{
    /// <summary>
    /// Raised by the <see cref="Autodesk3dsmax"/> helpers when a 3dsmax install, registry key or
    /// configuration file cannot be used; the inner exception holds the original failure.
    /// </summary>
    [Serializable]
    public class Autodesk3dsmaxException : Exception
    {
        public Autodesk3dsmaxException()
            : base()
        {
        }

        public Autodesk3dsmaxException(String message)
            : base(message)
        {
        }

        public Autodesk3dsmaxException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// This constructor lets the exception be rebuilt during deserialization.
        /// </summary>
        protected Autodesk3dsmaxException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    } // Autodesk3dsmaxException
} // LORVIVIO.Interop.Autodesk3dsmax namespace
