using System;

namespace LORVIVIO.Editor.Dialog
{
    /// <summary>
    /// When implemented provides a way to map a view model to the dialog that has been registered
    /// to display it to the UI user.
    /// </summary>
    public interface IDialogTypeResolver
    {
        #region Methods
        /// <summary>
        /// Trys to resolve the dialog type for the specified view model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of view model to resolve to a dialog type.</typeparam>
        /// <param name="viewModel">The object to resolve.</param>
        /// <returns>The dialog type that the specified viewmodel maps to.</returns>
        Type Resolve<TViewModel>(TViewModel viewModel);
        #endregion
    } // LORVIVIO.Editor.Dialog.IDialogTypeResolver {Interface}
} // LORVIVIO.Editor.Dialog {Namespace}
