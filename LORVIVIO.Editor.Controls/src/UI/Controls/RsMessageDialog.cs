using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Shows a message to the user in a dialog with an OK option.
    /// </summary>
    public static class RsMessageDialog
    {
        #region Methods
        /// <summary>
        /// Shows the specified message in a modal dialog owned by the active window and waits
        /// until the user closes it.
        /// </summary>
        /// <param name="message">
        /// The message to show.
        /// </param>
        public static void Show(string message)
        {
            RsDialog dialog = new RsDialog
            {
                Content = new RsMessageDialogControl { Message = message, Image = MessageDialogImage.None },
                CanCancel = false,
                SizeWindowToContent = true,
            };
            dialog.Add("OK", () => true);
            dialog.Show();
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.RsMessageDialog {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
