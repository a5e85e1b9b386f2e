namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Provides a base class for the changes recorded by the <see cref="UndoEngine"/>.
    /// </summary>
    public abstract class ChangeBase : IChange
    {
        #region Methods
        /// <summary>
        /// Creates the arguments describing this change; by default a change has none.
        /// </summary>
        public virtual IChangeEventArgs CreateChangeArguments()
        {
            return null;
        }

        /// <summary>
        /// Applies the change again.
        /// </summary>
        public abstract void Redo();

        /// <summary>
        /// Reverts the change.
        /// </summary>
        public abstract void Undo();
        #endregion
    } // LORVIVIO.Editor.Model.ChangeBase {Class}
} // LORVIVIO.Editor.Model {Namespace}
