namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented represents an object that can give access to the undo engine that records
    /// the changes made to it.
    /// </summary>
    public interface IUndoEngineProvider
    {
        #region Properties
        /// <summary>
        /// Gets the undo engine that records changes, or null when changes are not recorded.
        /// </summary>
        UndoEngine UndoEngine { get; }
        #endregion
    } // LORVIVIO.Editor.Model.IUndoEngineProvider {Interface}
} // LORVIVIO.Editor.Model {Namespace}
