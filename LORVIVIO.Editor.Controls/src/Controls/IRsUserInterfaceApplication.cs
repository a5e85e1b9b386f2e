using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Defines the members required to interact with applications the user interfaces are visible
    /// and run by the user. Normally the painting library provides the implementation of this but there
    /// are certain instances where the application itself wants to handle the closing so it can interact
    /// with the user.
    /// </summary>
    internal interface IRsUserInterfaceApplication
    {
        /// <summary>
        /// Gets a value indicating whether the application is in the process of exiting.
        /// </summary>
        bool Exiting { get; }

        /// <summary>
        /// Gets the collection containing all the windows opened by the application.
        /// </summary>
        WindowCollection Windows { get; }

        /// <summary>
        /// Determines whether all of the specified windows can be closed without any
        /// user interaction.
        /// </summary>
        /// <param name="windows">
        /// The windows that need to be checked for closing.
        /// </param>
        /// <returns>
        /// A value indicating whether all the specified windows can be closed without prompting
        /// the user for something or doing other kinds of interactions.
        /// </returns>
        bool CanCloseWithoutInteraction(ISet<Window> windows);

        /// <summary>
        /// Forces the application to exit without allowing dialogs to block the quitting.
        /// </summary>
        void ForceExit();

        /// <summary>
        /// Shuts down the application framework when the session is ending like the
        /// application itself was exiting.
        /// </summary>
        void HandleOnExiting();

        /// <summary>
        /// Handles the creation of the shutdown data and passes it onto the specified
        /// command handler.
        /// </summary>
        /// <param name="windows">
        /// The collection of windows that have been closed.
        /// </param>
        /// <param name="e">
        /// The event data for the event that captures all the windows closing.
        /// </param>
        void HandleWindowsClosing(ISet<Window> windows, CancelEventArgs e);

        /// <summary>
        /// Handles the exit command being executed.
        /// </summary>
        /// <param name="data">
        /// The execute command data associated with the command.
        /// </param>
        void OnExit(ExecuteCommandData data);
    } // LORVIVIO.Editor.Controls.IRsUserInterfaceApplication {Interface}
} // LORVIVIO.Editor.Controls {Namespace}
