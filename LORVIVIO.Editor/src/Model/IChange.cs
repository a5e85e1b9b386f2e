namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented represents a single change recorded by the <see cref="UndoEngine"/> that
    /// can be undone and redone.
    /// </summary>
    public interface IChange
    {
        #region Methods
        /// <summary>
        /// Creates the arguments describing this change for listeners, or null if the change
        /// has none.
        /// </summary>
        IChangeEventArgs CreateChangeArguments();

        /// <summary>
        /// Applies the change again.
        /// </summary>
        void Redo();

        /// <summary>
        /// Reverts the change.
        /// </summary>
        void Undo();
        #endregion
    } // LORVIVIO.Editor.Model.IChange {Interface}
} // LORVIVIO.Editor.Model {Namespace}
