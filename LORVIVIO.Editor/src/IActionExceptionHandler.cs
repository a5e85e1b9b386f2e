using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// When implemented provides a way of handling a exception raised while executing a
    /// click action.
    /// </summary>
    public interface IActionExceptionHandler
    {
        #region Methods
        /// <summary>
        /// Handles the specified exception.
        /// </summary>
        /// <param name="ex">The exception to handle.</param>
        /// <returns>
        /// True if the exception has been handled and the executing thread should continue;
        /// otherwise, false.
        /// </returns>
        bool HandleException(Exception ex);
        #endregion Methods
    } // LORVIVIO.Editor.IActionExceptionHandler {Interface}
} // LORVIVIO.Editor {Namespace}
