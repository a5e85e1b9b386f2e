using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Shell
{
    /// <summary>
    /// Represents some information about a given <see cref="Window"/> instance.
    /// </summary>
    public class WindowInfo
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="WindowInfo"/> class
        /// using the specified window.
        /// </summary>
        /// <param name="window">
        /// The window this class represents.
        /// </param>
        internal WindowInfo(Window window)
        {
            Window = window;
            // The handle is read once, at construction, and is not refreshed if the window later
            // gets a new handle.
            Handle = NativeMethods.GetHandle(window);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the system handle to the window this object represents.
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Gets the window this class represents.
        /// </summary>
        public Window Window { get; private set; }
        #endregion
    }
}
