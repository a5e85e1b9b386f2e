using System;
using System.Threading.Tasks;
using System.Windows;

namespace LORVIVIO.Editor.Dialog
{
    /// <summary>
    /// Represents a dialog service with standard implementation that uses an IDialogFactory
    /// interface to create the dialogs.
    /// </summary>
    public sealed class DialogService : IDialogService
    {
        #region Fields
        /// <summary>
        /// The dialog factory that's been specified for this class.
        /// </summary>
        private readonly IDialogFactory _dialogFactory;

        /// <summary>
        /// The dialog type resolver that has been specified for this class.
        /// </summary>
        private readonly IDialogTypeResolver _dialogTypeResolver;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogService"/> class.
        /// </summary>
        /// <param name="dialogFactory">The factory to use to create dialogs.</param>
        /// <param name="dialogTypeResolver">
        /// The object that resolves the dialog type for view models given to this class.
        /// </param>
        public DialogService(IDialogFactory dialogFactory, IDialogTypeResolver dialogTypeResolver)
        {
            // Both collaborators are required up front so that a missing dependency fails at
            // construction rather than on the first dialog request.
            _dialogFactory = dialogFactory ??
                throw new ArgumentNullException(nameof(dialogFactory));
            _dialogTypeResolver = dialogTypeResolver ??
                throw new ArgumentNullException(nameof(dialogTypeResolver));
        }
        #endregion

        #region IDialogService Implementation
        /// <summary>
        /// Opens the window for the specified view model.
        /// </summary>
        /// <typeparam name="TViewModel">
        /// The type of viewmodel to resolve into a dialog type.
        /// </typeparam>
        /// <param name="viewModel">
        /// The viewmodel to resolve into a dialog type and show.
        /// </param>
        public void Show<TViewModel>(TViewModel viewModel)
        {
            // The resolver returns null for an unmapped view model. Calling GetType on a null view
            // model here throws NullReferenceException while building the message.
            Type dialogType = _dialogTypeResolver.Resolve(viewModel);
            if (dialogType == null)
            {
                string error =
                    $"Unable to resolve the dialog type for view model type '{viewModel.GetType()}'.";
                throw new ArgumentOutOfRangeException(nameof(viewModel), error);
            }

            Window dialog = _dialogFactory.Create(dialogType);
            // The DataContext is set before Show so that bindings see the view model from the
            // first layout pass.
            dialog.DataContext = viewModel;
            dialog.Show();
        }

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
        public bool? ShowDialog<TViewModel>(TViewModel viewModel)
        {
            Type dialogType = _dialogTypeResolver.Resolve(viewModel);
            if (dialogType == null)
            {
                string error =
                    $"Unable to resolve the dialog type for view model type '{viewModel.GetType()}'.";
                throw new ArgumentOutOfRangeException(nameof(viewModel), error);
            }

            Window window = _dialogFactory.Create(dialogType);
            window.DataContext = viewModel;
            // The owner is the focused window, or the main window if none has focus. This keeps
            // the modal centred over and blocking the window the user was working in.
            window.Owner = GetActiveWindow() ?? Application.Current.MainWindow;
            return window.ShowDialog();
        }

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
        public async Task<bool?> ShowDialogAsync<TViewModel>(TViewModel viewModel)
        {
            Type dialogType = _dialogTypeResolver.Resolve(viewModel);
            if (dialogType == null)
            {
                string error =
                    $"Unable to resolve the dialog type for view model type '{viewModel.GetType()}'.";
                throw new ArgumentOutOfRangeException(nameof(viewModel), error);
            }

            // The check runs before the window is created because the Closed handler below reads
            // the result through IModalWindow.
            if (!typeof(IModalWindow).IsAssignableFrom(dialogType))
            {
                string error =
                    "Can only use the ShowDialogAsync method with windows that implement the IModalWindow interface.";
                throw new InvalidOperationException(error);
            }

            Window window = _dialogFactory.Create(dialogType);
            window.DataContext = viewModel;
            // Ownership is set as in ShowDialog, but the window is shown modelessly. The caller
            // only awaits its closing, and other windows stay interactive.
            window.Owner = GetActiveWindow() ?? Application.Current.MainWindow;
            TaskCompletionSource<bool> windowClosedTaskCompletionSource =
                new TaskCompletionSource<bool>();
            // The handler is attached before Show so that a close during showing still completes
            // the task. The result comes from IModalWindow.Result, so the returned value is never
            // null.
            window.Closed +=
                (_, unusedHandler) =>
                {
                    IModalWindow dialog = (IModalWindow)window;
                    windowClosedTaskCompletionSource.SetResult(dialog.Result);
                };
            window.Show();
            // The method completes on the Closed event, not on return from Show.
            return await windowClosedTaskCompletionSource.Task;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Tries to find the window that is current focused.
        /// </summary>
        /// <returns>The current focused window.</returns>
        private Window GetActiveWindow()
        {
            // Returns the first window in Application.Current.Windows that has keyboard focus on
            // itself or a descendant. Returns null when none does.
            Window window = null;
            foreach (Window activeWindow in Application.Current.Windows)
            {
                if (activeWindow.IsKeyboardFocused || activeWindow.IsKeyboardFocusWithin)
                {
                    window = activeWindow;
                    break;
                }
            }
            return window;
        }
        #endregion
    } // LORVIVIO.Editor.Dialog.DialogService {Class}
} // LORVIVIO.Editor.Dialog {Namespace}
