using System;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Raised when a batch of changes (an undo/redo block) has been made, undone or redone as one
    /// step. The property name is empty, which listeners read as "any property may have changed".
    /// </summary>
    public class EditorCompositeChangedEventArgs : EditorPropertyChangedEventArgs
    {
        #region Properties
        /// <summary>
        /// The composite command that holds the changes of the block.
        /// </summary>
        public ICompositeUndoRedoCommand Command { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="EditorCompositeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="model">The model the block was opened on.</param>
        /// <param name="command">The composite command of the block.</param>
        public EditorCompositeChangedEventArgs(IModel model, ICompositeUndoRedoCommand command)
            : base(model, String.Empty)
        {
            this.Command = command;
        }
        #endregion // Constructor(s)
    } // EditorCompositeChangedEventArgs
} // LORVIVIO.Base.Editor
