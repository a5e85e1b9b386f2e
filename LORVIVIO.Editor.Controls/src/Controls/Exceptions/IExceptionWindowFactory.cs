using System;
using System.Net.Mail;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Exceptions
{
    /// <summary>
    /// Defines the members required to provide an exception window to display to the user when an
    /// exception occurs that is unhandled and can't be recovered from.
    /// </summary>
    internal interface IExceptionWindowFactory
    {
        /// <summary>
        /// Creates a exception window using the specified exception as its context. The exception
        /// window can be a dialog or a windowless dialog that simulates the application about to
        /// crash as it blocks all its process (if a fatal exception like a stack overflow) exception.
        /// </summary>
        /// <param name="ex">
        /// The exception that is whilst executing a command in the application.
        /// </param>
        /// <returns>
        /// A window that represents the exception that is passed in.
        /// </returns>
        Window CreateExceptionWindow(Exception ex);
    } // LORVIVIO.Editor.Controls.Exceptions.IExceptionWindowFactory {Interface}
} // LORVIVIO.Editor.Controls.Exceptions {Namespace}
