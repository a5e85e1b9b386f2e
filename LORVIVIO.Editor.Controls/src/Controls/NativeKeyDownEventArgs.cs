using System;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides data for the <see cref="RsWindow.NativeKeyDown"/> event, raised for a key that
    /// the window received through its native message loop.
    /// </summary>
    public class NativeKeyDownEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="NativeKeyDownEventArgs"/> class.
        /// </summary>
        /// <param name="key">
        /// The key that was pressed.
        /// </param>
        public NativeKeyDownEventArgs(Key key)
        {
            this.Key = key;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the key that was pressed.
        /// </summary>
        public Key Key { get; }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.NativeKeyDownEventArgs {Class}
} // LORVIVIO.Editor.Controls {Namespace}
