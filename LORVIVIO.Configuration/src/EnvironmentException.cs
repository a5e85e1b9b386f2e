using System;

namespace LORVIVIO.Configuration
{

    /// <summary>
    /// Exception thrown when an environment operation (e.g. ReverseSubst) fails.
    /// </summary>
    public class EnvironmentException : Exception
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; with message and inner exception.
        /// </summary>
        public EnvironmentException(String message, Exception inner)
            : base(message, inner)
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Configuration namespace
