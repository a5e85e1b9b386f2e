using System;

namespace LORVIVIO.Interop.Bugstar
{

    /// <summary>
    /// An exception thrown to indicate an error while scheduling or processing
    /// a Bugstar request.
    /// </summary>
    public class BugstarException : Exception
    {
        /// <summary>
        /// Raised for failures while scheduling or processing tracker requests. The inner-exception
        /// overload keeps the original cause.
        /// </summary>
        public BugstarException(string message)
            : base(message)
        {
        }

        public BugstarException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

} // namespace LORVIVIO.Interop.Bugstar
