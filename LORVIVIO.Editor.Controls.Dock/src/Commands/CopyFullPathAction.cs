using System;
using LORVIVIO.Editor.Controls.Dock.ViewModel;

namespace LORVIVIO.Editor.Controls.Dock.Commands
{
    /// <summary>
    /// The action that copies the full path of the active document to the clipboard.
    /// </summary>
    public class CopyFullPathAction : ButtonAction<DocumentItem>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CopyFullPathAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The resolver that gives the active document.
        /// </param>
        public CopyFullPathAction(ParameterResolverDelegate<DocumentItem> resolver)
            : base(resolver)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the active document has a path.
        /// </summary>
        public override bool CanExecute(DocumentItem parameter)
        {
            return parameter != null && !String.IsNullOrEmpty(parameter.FullPath);
        }

        /// <summary>
        /// Copies the path.
        /// </summary>
        public override void Execute(DocumentItem parameter)
        {
            System.Windows.Clipboard.SetText(parameter.FullPath);
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Dock.Commands.CopyFullPathAction {Class}
} // LORVIVIO.Editor.Controls.Dock.Commands {Namespace}
