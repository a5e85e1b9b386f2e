using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Editor.Controls.Dock.ViewModel;

namespace LORVIVIO.Editor.Controls.Dock.Commands
{
    /// <summary>
    /// The action that opens the folder holding the active document in Explorer, with the
    /// document selected.
    /// </summary>
    public class OpenContainingFolderAction : ButtonAction<DocumentItem>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="OpenContainingFolderAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The resolver that gives the active document.
        /// </param>
        public OpenContainingFolderAction(ParameterResolverDelegate<DocumentItem> resolver)
            : base(resolver)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the active document's file exists.
        /// </summary>
        public override bool CanExecute(DocumentItem parameter)
        {
            return parameter != null && !String.IsNullOrEmpty(parameter.FullPath) && File.Exists(parameter.FullPath);
        }

        /// <summary>
        /// Opens the folder.
        /// </summary>
        public override void Execute(DocumentItem parameter)
        {
            Process.Start("explorer.exe", "/select,\"" + parameter.FullPath + "\"");
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Dock.Commands.OpenContainingFolderAction {Class}
} // LORVIVIO.Editor.Controls.Dock.Commands {Namespace}
