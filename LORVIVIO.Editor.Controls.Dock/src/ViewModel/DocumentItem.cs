using System.ComponentModel;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Editor.Controls.Dock.ViewModel
{
    /// <summary>
    /// The view model of a document shown as a tab of a document pane: the file it shows and the
    /// undo engine of its edits.
    /// </summary>
    public class DocumentItem : NotifyPropertyChangedBase, IDockingPaneItem
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="FullPath"/> property.
        /// </summary>
        private string _fullPath;

        /// <summary>
        /// The private field used for the <see cref="UndoEngine"/> property.
        /// </summary>
        private UndoEngine _undoEngine;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets the full path of the file this document shows; null or empty when it
        /// has not been saved.
        /// </summary>
        public string FullPath
        {
            get { return this._fullPath; }
            set { this.SetProperty(ref this._fullPath, value); }
        }

        /// <summary>
        /// Gets or sets the undo engine that records this document's edits; null when the
        /// document cannot be undone.
        /// </summary>
        public UndoEngine UndoEngine
        {
            get { return this._undoEngine; }
            set { this.SetProperty(ref this._undoEngine, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Called before the document's tab closes; setting <see cref="CancelEventArgs.Cancel"/>
        /// keeps it open. The default keeps nothing open.
        /// </summary>
        /// <param name="e">
        /// The data for the closing.
        /// </param>
        public virtual void OnClosing(CancelEventArgs e)
        {
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Dock.ViewModel.DocumentItem {Class}
} // LORVIVIO.Editor.Controls.Dock.ViewModel {Namespace}
