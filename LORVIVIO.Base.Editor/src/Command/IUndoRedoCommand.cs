namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Common base for atomic and composite commands.
    /// </summary>
    public interface IUndoRedoCommand
    {
        #region Public Properties

        /// <summary>
        /// The tag to display.
        /// </summary>
        string Tag { get; }

        /// <summary>
        /// The modifiedstate of the model after the undo/redo change was issued.
        /// </summary>
        bool ModifiedState { get; set; }

        #endregion
    }
}
