using System.Threading.Tasks;

namespace LORVIVIO.Editor.Dialog
{
    /// <summary>
    /// When implemented provides a way to display a dialog window to the UI user.
    /// </summary>
    public interface IDialogService
    {
        #region Methods
        /// <summary>
        /// Opens the window for the specified view model.
        /// </summary>
        /// <typeparam name="TViewModel">
        /// The type of viewmodel to resolve into a dialog type.
        /// </typeparam>
        /// <param name="viewModel">
        /// The viewmodel to resolve into a dialog type and show.
        /// </param>
        void Show<TViewModel>(TViewModel viewModel);

        /// <summary>
        /// Opens the window as a modal with the specified view model.
        /// </summary>
        /// <typeparam name="TViewModel">
        /// The type of viewmodel to resolve into a dialog type.
        /// </typeparam>
        /// <param name="viewModel">
        /// The viewmodel to resolve into a dialog type and show.
        /// </param>
        /// <returns>
        /// The dialog result for the newly created window;
        /// otherwise, null if no dialog has been created due to an error.
        /// </returns>
        bool? ShowDialog<TViewModel>(TViewModel viewModel);

        /// <summary>
        /// Opens the modal window for the specified viewmodel.
        /// </summary>
        /// <typeparam name="TViewModel">
        /// The type of viewmodel to resolve into a dialog type.
        /// </typeparam>
        /// <param name="viewModel">
        /// The viewmodel to resolve into a dialog type and show.
        /// </param>
        /// <returns>
        /// A dialog result task.
        /// </returns>
        Task<bool?> ShowDialogAsync<TViewModel>(TViewModel viewModel);
        #endregion
    } // LORVIVIO.Editor.Dialog.IDialogService {Interface}
} // LORVIVIO.Editor.Dialog {Namespace}
