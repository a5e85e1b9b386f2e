/*
 * Defines an undo/redo command built from child commands, held on a last-in, first-out stack.
 */
using System.Collections.Generic;

namespace LORVIVIO.Base.Editor.Command
{
    public interface ICompositeUndoRedoCommand : IUndoRedoCommand
    {
        Stack<IUndoRedoCommand> Children { get; }
    }
}
