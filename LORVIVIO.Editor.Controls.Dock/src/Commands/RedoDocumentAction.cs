using LORVIVIO.Editor.Controls.Dock.ViewModel;

namespace LORVIVIO.Editor.Controls.Dock.Commands
{
    /// <summary>
    /// The action that redoes the last undone edit of the active document.
    /// </summary>
    public class RedoDocumentAction : ButtonAction<DocumentItem>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RedoDocumentAction"/> class.
        /// </summary>
        /// <param name="resolver">
        /// The resolver that gives the active document.
        /// </param>
        public RedoDocumentAction(ParameterResolverDelegate<DocumentItem> resolver)
            : base(resolver)
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the active document has an edit to redo.
        /// </summary>
        public override bool CanExecute(DocumentItem parameter)
        {
            return parameter != null && parameter.UndoEngine != null && parameter.UndoEngine.CanRedo;
        }

        /// <summary>
        /// Redoes the edit.
        /// </summary>
        public override void Execute(DocumentItem parameter)
        {
            parameter.UndoEngine.Redo();
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Dock.Commands.RedoDocumentAction {Class}
} // LORVIVIO.Editor.Controls.Dock.Commands {Namespace}
