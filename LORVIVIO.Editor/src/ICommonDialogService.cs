using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// When implemented by an application service shows the common open, save and folder dialogs
    /// to the user.
    /// </summary>
    public interface ICommonDialogService
    {
        /// <summary>
        /// Shows an open file dialog.
        /// </summary>
        /// <param name="directory">Initial directory; empty for the default.</param>
        /// <param name="filename">Initial file name; empty for none.</param>
        /// <param name="filter">Filter string, such as "PNG (*.png)|*.png".</param>
        /// <param name="filterIndex">Index of the filter selected first.</param>
        /// <param name="filepath">The file the user picked.</param>
        /// <returns>False when the user cancelled.</returns>
        bool ShowOpenFile(string directory, string filename, string filter, int filterIndex, out string filepath);

        /// <summary>
        /// Shows a save file dialog.
        /// </summary>
        /// <param name="directory">Initial directory; empty or null for the default.</param>
        /// <param name="filename">Initial file name; empty or null for none.</param>
        /// <param name="filter">Filter string, such as "PNG (*.png)|*.png".</param>
        /// <param name="filterIndex">Index of the filter selected first.</param>
        /// <param name="filepath">The file the user chose.</param>
        /// <returns>False when the user cancelled.</returns>
        bool ShowSaveFile(string directory, string filename, string filter, int filterIndex, out string filepath);

        /// <summary>
        /// Shows a folder dialog in which several folders can be picked.
        /// </summary>
        /// <param name="id">Identifies the dialog so it can remember its last folder; Guid.Empty for none.</param>
        /// <param name="directory">Initial directory.</param>
        /// <param name="title">Dialog title; empty for the default.</param>
        /// <param name="folders">The folders the user picked.</param>
        /// <returns>False when the user cancelled.</returns>
        bool ShowMultiSelectFolder(Guid id, string directory, string title, out string[] folders);
    } // LORVIVIO.Editor.ICommonDialogService {Interface}
} // LORVIVIO.Editor {Namespace}
