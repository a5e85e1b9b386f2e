using System;
using System.Windows;

namespace LORVIVIO.Editor.Dialog
{
    /// <summary>
    /// When implemented by a class defines a factory that can create dialog objects.
    /// </summary>
    public interface IDialogFactory
    {
        #region Methods
        /// <summary>
        /// Creates a new window dialog based on the specified type.
        /// </summary>
        /// <param name="dialogType">
        /// The type of window you want to create. This must inherit the System.Windows.Window
        /// class
        /// </param>
        /// <returns>
        /// The window object that represents the specified dialog type.
        /// </returns>
        Window Create(Type dialogType);
        #endregion
    } // LORVIVIO.Editor.Dialog.IDialogFactory {Interface}
} // LORVIVIO.Editor.Dialog {Namespace}
