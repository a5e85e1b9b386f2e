using System;
using System.Diagnostics;
using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Defines a base class that is used to handle the opening of the context help for a window
    /// or application.
    /// </summary>
    public abstract class WindowContextHelpHandler
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="WindowContextHelpHandler"/>
        /// class to open the help using the specified process.
        /// </summary>
        /// <param name="filename">
        /// The path to the help file that will be opened when executed.
        /// </param>
        /// <returns>
        /// A instance of a derived type of <see cref="WindowContextHelpHandler"/> that will open the
        /// specific help file.
        /// </returns>
        public static WindowContextHelpHandler ProcessHelp(string filename)
        {
            // The returned handler ignores the window handle it is given and starts the same file
            // on every request.
            return new ProccessStartImpl(filename);
        }

        /// <summary>
        /// When overridden in a derived class handles the opening of the help documentation.
        /// </summary>
        /// <param name="window">
        /// The handle to the editor window being displayed at the point when the user requests
        /// a help file for it; or NULL when a window is not present.
        /// </param>
        protected abstract void HandleOverride(IntPtr window);

        /// <summary>
        /// Handles the opening of the help documentation. Exceptions are silently ignored.
        /// </summary>
        /// <param name="window">
        /// The handle to the editor window being displayed at the point when the user requests
        /// a help file for it; or NULL when a window is not present.
        /// </param>
        internal void Handle(IntPtr window)
        {
            // Any failure while opening help, such as a missing file, is swallowed so that a help
            // request can never bring down the editor.
            try
            {
                this.HandleOverride(window);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Defines a implementation of <see cref="WindowContextHelpHandler"/> that will open a process
        /// that should be handling the displaying of the context help.
        /// </summary>
        private class ProccessStartImpl : WindowContextHelpHandler
        {
            /// <summary>
            /// The path to the executable that will be opened when the help documentation is requested.
            /// </summary>
            private readonly string _filename;

            /// <summary>
            /// Initializes a new instance of the <see cref="WindowContextHelpHandler.ProccessStartImpl"/> class.
            /// </summary>
            /// <param name="filename">
            /// The path to the executable that will be opened when the help documentation is requested.
            /// </param>
            public ProccessStartImpl(string filename)
            {
                // The path is stored as given and only used when help is requested, so a bad path
                // surfaces as an exception that Handle swallows.
                this._filename = filename;
            }

            /// <summary>
            /// Handles the opening of the help documentation.
            /// </summary>
            /// <param name="window">
            /// The handle to the editor window being displayed at the point when the user requests
            /// a help file for it; or NULL when a window is not present.
            /// </param>
            protected override void HandleOverride(IntPtr window)
            {
                // Process.Start opens the path through the shell, so a document path opens in its
                // associated viewer rather than needing to be an executable.
                Process.Start(this._filename);
            }
        }
    }
}
