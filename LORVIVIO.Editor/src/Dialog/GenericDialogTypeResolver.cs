using System;

namespace LORVIVIO.Editor.Dialog
{
    /// <summary>
    /// A dialog type resolver that resolves into generically specified window type.
    /// </summary>
    /// <typeparam name="TViewModel">
    /// The type we wish to resolve from. e.g. RsMapAreaFilter
    /// </typeparam>
    /// <typeparam name="TWindow">
    /// The type we wish to resolve to. e.g. AreaFilterWindow
    /// </typeparam>
    public sealed class GenericDialogTypeResolver<TViewModel, TWindow> : IDialogTypeResolver
    {
        /// <summary>
        /// Trys to resolve the dialog type for the specified view model.
        /// </summary>
        /// <typeparam name="TViewModelArg">The type of view model to resolve to a dialog type.</typeparam>
        /// <param name="viewModel">The object to resolve.</param>
        /// <returns>The dialog type that the specified viewmodel maps to.</returns>
        public Type Resolve<TViewModelArg>(TViewModelArg viewModel)
        {
            Type toReturn = null;
            // This is an exact runtime type match, so subclasses of TViewModel do not resolve. A
            // null view model throws here.
            if (viewModel.GetType() == typeof(TViewModel))
            {
                toReturn = typeof(TWindow);
            }

            return toReturn;
        }
    } // LORVIVIO.Editor.Dialog.GenericDialogTypeResolver
} // LORVIVIO.Editor.Dialog
