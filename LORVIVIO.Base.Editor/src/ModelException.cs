using System;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Raised when an operation on a model or view model fails; the cause is kept as the inner
    /// exception.
    /// </summary>
    public class ModelException : Exception
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ModelException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ModelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        #endregion // Constructor(s)
    } // ModelException
} // LORVIVIO.Base.Editor
