using System;

namespace LORVIVIO.Editor.Controls.Exceptions
{
    /// <summary>
    /// When implemented provides a method to call whenever an exception in the dispatcher loop
    /// is detected.
    /// </summary>
    public interface IExceptionHandler
    {
        #region Methods

        /// <summary>
        /// Raised whenever an unhandled exception is happened to be thrown in the
        /// main dispatcher thread.
        /// </summary>
        void HandleException(Exception ex);

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Exceptions.IExceptionHandler {Interface}
} // LORVIVIO.Editor.Controls.Exceptions {Namespace}
