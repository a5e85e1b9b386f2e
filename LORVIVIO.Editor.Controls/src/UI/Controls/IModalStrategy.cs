using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// When implemented, represents a strategy used to show a window as a modal dialog.
    /// </summary>
    public interface IModalStrategy
    {
        #region Methods

        /// <summary>
        /// Shows the specified window as a modal dialog.
        /// </summary>
        /// <param name="modalWindow">
        /// The window to show modally.
        /// </param>
        /// <returns>
        /// The dialog result of the window once it has been closed.
        /// </returns>
        bool? ShowDialog(Window modalWindow);

        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.IModalStrategy {Interface}
} // LORVIVIO.Editor.UI.Controls
