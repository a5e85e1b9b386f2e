using System.Reflection;

namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Undo/redo step for a single property change on one model, holding both values.
    /// </summary>
    public interface IAtomicUndoRedoCommand : IUndoRedoCommand
    {
        /// <summary>
        /// The model whose property changed and on which the undo or redo is applied.
        /// </summary>
        IModel Sender { get; }

        /// <summary>
        /// Gets the value of the property before the change was issued.
        /// </summary>
        object PreviousValue { get; }

        /// <summary>
        /// Gets the value of the property after the change has been issued.
        /// </summary>
        object NewValue { get; }

        /// <summary>
        /// Gets a referenceob which property on the model this undo/redo command was triggered
        /// </summary>
        PropertyInfo Property { get; }

        /// <summary>
        /// Gets a reference to the setter for the property on the model this undo/redo command was triggered
        /// </summary>
        PropertySetDelegate Setter { get; }
    }
}
