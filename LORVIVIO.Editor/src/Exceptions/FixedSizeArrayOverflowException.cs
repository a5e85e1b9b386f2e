using System;

namespace LORVIVIO.Editor.Exceptions
{
    /// <summary>
    /// Represents the exception that is thrown when the array of fixed size is going to go out of bounds.
    /// </summary>
    [Serializable]
    public class FixedSizeArrayOverflowException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedSizeArrayOverflowException"/> class.
        /// </summary>
        /// <param name="exceptionMessage">
        /// The message that describes the error.
        /// </param>
        public FixedSizeArrayOverflowException(String exceptionMessage)
            : base(exceptionMessage)
        {
        }
    } // LORVIVIO.Editor.Exceptions.FixedSizeArrayOverflowException {Class}
} // LORVIVIO.Editor.Exceptions {Namespace}
