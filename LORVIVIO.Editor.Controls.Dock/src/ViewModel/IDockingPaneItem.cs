using System.ComponentModel;

namespace LORVIVIO.Editor.Controls.Dock.ViewModel
{
    /// <summary>
    /// The view model of an item shown in a docking pane.
    /// </summary>
    public interface IDockingPaneItem
    {
        /// <summary>
        /// Called before the item's tab closes; setting <see cref="CancelEventArgs.Cancel"/>
        /// keeps it open.
        /// </summary>
        /// <param name="e">
        /// The data for the closing.
        /// </param>
        void OnClosing(CancelEventArgs e);
    } // LORVIVIO.Editor.Controls.Dock.ViewModel.IDockingPaneItem {Interface}
} // LORVIVIO.Editor.Controls.Dock.ViewModel {Namespace}
