using System;
using System.Net.Mail;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Exceptions
{
    /// <summary>
    /// Defines the members required to provide a handler for all the different commands that can
    /// be performed using the exception window.
    /// </summary>
    public interface IExceptionWindowCommandHandlers
    {
        /// <summary>
        /// Gets a value indicating whether a command handler for continueing execution of the application
        /// has been set and is enabled.
        /// </summary>
        bool CanContinue { get; }

        /// <summary>
        /// Gets a value indicating whether a command handler for creating a bug related to
        /// the current exception has been set and is enabled.
        /// </summary>
        bool CanGenerateBug { get; }

        /// <summary>
        /// Gets a value indicating whether a command handler for generating an email containing
        /// the current exception has been set and is enabled.
        /// </summary>
        bool CanGenerateEmail { get; }

        /// <summary>
        /// Gets a value indicating whether a command handler for logging the current exception
        /// has been set and is enabled.
        /// </summary>
        bool CanShowApplicationLog { get; }

        /// <summary>
        /// Gets a value indicating whether a command handler for quitting the application has been
        /// set and is enabled.
        /// </summary>
        bool CanQuit { get; }

        /// <summary>
        /// Handles the continue command.
        /// </summary>
        /// <param name="exception">
        /// The exception that is being handled.
        /// </param>
        void OnContinue(Exception exception);

        /// <summary>
        /// Handles the generating an bug command.
        /// </summary>
        /// <param name="exception">
        /// The exception that is being handled.
        /// </param>
        void OnGenerateBug(Exception exception);

        /// <summary>
        /// Handles the generating an email command.
        /// </summary>
        /// <param name="exception">
        /// The exception that is being handled.
        /// </param>
        void OnGenerateEmail(Exception exception);

        /// <summary>
        /// Handles the log command.
        /// </summary>
        /// <param name="exception">
        /// The exception that is being handled.
        /// </param>
        void OnShowApplicationLog(Exception exception);

        /// <summary>
        /// Handles the quit command.
        /// </summary>
        /// <param name="exception">
        /// The exception that is being handled.
        /// </param>
        void OnQuit(Exception exception);
    } // LORVIVIO.Editor.Controls.Exceptions.IExceptionWindowCommandHandlers {Interface}
} // LORVIVIO.Editor.Controls.Exceptions {Namespace}
