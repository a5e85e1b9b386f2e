using System;
using System.Diagnostics;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Defines a handler that can be used to process the window help message.
    /// </summary>
    public abstract class WindowContextHelpHandler
    {
        #region Methods
        /// <summary>
        /// Handles the help response in some way, for the window with the specified
        /// window handle.
        /// </summary>
        /// <param name="window">
        /// The window handle for the window that requested the help.
        /// </param>
        protected abstract void HandleOverride(IntPtr window);

        /// <summary>
        /// Returns a handler that will handle the help response by starting the specified
        /// process in some way.
        /// </summary>
        /// <param name="filename">
        /// The name of the executable to start when the handle method is called.
        /// </param>
        /// <returns>
        /// A handler that will handle the help response by starting the specified process
        /// in some way.
        /// </returns>
        public static WindowContextHelpHandler ProcessHelp(string filename)
        {
            // Each call returns a new handler that only remembers the file name; nothing is
            // started until Handle runs.
            return new ProccessStartImpl(filename);
        }

        /// <summary>
        /// Handles the help response in some way, for the window with the specified
        /// window handle.
        /// </summary>
        /// <param name="window">
        /// The window handle for the window that requested the help.
        /// </param>
        internal void Handle(IntPtr window)
        {
            // Any failure in the handler is swallowed, so a missing program or bad path never
            // escapes to the code that routes the help message. It also means such failures are
            // not reported.
            try
            {
                this.HandleOverride(window);
            }
            catch (Exception)
            {
            }
        }
        #endregion Methods

        /// <summary>
        /// Represents a help handler that will call the start method for a specified
        /// filename.
        /// </summary>
        private class ProccessStartImpl : WindowContextHelpHandler
        {
            #region Fields
            /// <summary>
            /// The name of the file that will be used to start the program.
            /// </summary>
            private readonly string _filename;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="ProccessStartImpl"/> class.
            /// </summary>
            /// <param name="filename">
            /// The name of the file that will be used to start the program.
            /// </param>
            public ProccessStartImpl(string filename)
            {
                _filename = filename;
            }
            #endregion Constructors

            #region Methods
            /// <summary>
            /// Handles the help response in some way, for the window with the specified
            /// window handle.
            /// </summary>
            /// <param name="window">
            /// The window handle for the window that requested the help.
            /// </param>
            protected override void HandleOverride(IntPtr window)
            {
                // The window handle is not used; the program starts on its own rather than tied to
                // the requesting window.
                Process.Start(_filename);
            }
            #endregion Methods
        }
    } // LORVIVIO.Editor.UI.Controls.Primitives.WindowContextHelpHandler {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
