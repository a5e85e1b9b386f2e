/*
 * Asks the user to confirm, then removes every overlay document from the main window's view model.
 * When there are no overlays it returns at once and shows no prompt.
 */
using System;
using System.Linq;
using System.Windows;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls;

namespace MapViewer.Commands
{
    /// <summary>
    /// Closes every open overlay after the user agrees; a refusal throws
    /// <see cref="OperationCanceledException"/>.
    /// </summary>
    public class CloseAllOverlaysAction : ButtonAction<MainWindowViewModel>
    {
        #region Constructor
        public CloseAllOverlaysAction(MapViewerApp app)
            : base(data => ((MainWindow)app.MainWindow).ResolveViewModel(data))
        {
        }
        #endregion // Constructor

        #region Methods
        public override void Execute(MainWindowViewModel viewModel)
        {
            if (!viewModel.OverlayDocuments.Any())
            {
                return;
            }

            MessageBoxResult result = RsMessageBox.Show(
                "Close all overlays? Changes not saved to an overlay template are lost.", "Map Viewer",
                MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result != MessageBoxResult.OK)
            {
                throw new OperationCanceledException();
            }

            viewModel.RemoveAllOverlayDocuments();
        }
        #endregion // Methods
    } // MapViewer.Commands.CloseAllOverlaysAction {Class}
} // MapViewer.Commands {Namespace}
