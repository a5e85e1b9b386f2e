/*
 * Defines a serializable exception type derived from ApplicationException, whose three
 * constructors forward an optional message and inner exception to the base class.
 */
using System;

namespace LORVIVIO.Base.Win32
{
    #region Exceptions

    [Serializable]
    public class eSharedMemoryException : ApplicationException
    {
        public eSharedMemoryException()
            : base() { }

        public eSharedMemoryException(string message)
            : base(message) { }

        public eSharedMemoryException(string message, Exception inner)
            : base(message, inner) { }
    }
    #endregion // Exceptions

} // LORVIVIO.Base.Win32 namespace
