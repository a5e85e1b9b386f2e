namespace LORVIVIO.Editor.Dialog
{
    /// <summary>
    /// When implemented defines a dialog service dialog that does not return a value but instead
    /// return a result member that is generically fetchable.
    /// </summary>
    public interface IModalWindow
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether the modal was accepted, or closed by the X button.
        /// </summary>
        bool Result { get; }
        #endregion
    } // LORVIVIO.Editor.Dialog.IModalWindow {Interface}
} // LORVIVIO.Editor.Dialog {Namespace}
