using LORVIVIO.Editor.Controls.Dock.ViewModel;

namespace LORVIVIO.Editor.Controls.Dock.Commands
{
    /// <summary>
    /// The action that undoes the last edit of the active document.
    /// </summary>
    public class UndoDocumentAction : ButtonAction<DocumentItem>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="UndoDocumentAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The resolver that gives the active document.
        /// </param>
        public UndoDocumentAction(ParameterResolverDelegate<DocumentItem> resolver)
            : base(resolver)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the active document has an edit to undo.
        /// </summary>
        public override bool CanExecute(DocumentItem parameter)
        {
            return parameter != null && parameter.UndoEngine != null && parameter.UndoEngine.CanUndo;
        }

        /// <summary>
        /// Undoes the edit.
        /// </summary>
        public override void Execute(DocumentItem parameter)
        {
            parameter.UndoEngine.Undo();
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Dock.Commands.UndoDocumentAction {Class}
} // LORVIVIO.Editor.Controls.Dock.Commands {Namespace}
