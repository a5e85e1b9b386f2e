namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented represents a container (collection, dictionary, bit array) whose undo
    /// engine comes from the model that owns it.
    /// </summary>
    public interface IUndoEngineContainerProvider
    {
        #region Properties
        /// <summary>
        /// Gets the provider of the undo engine used by this container.
        /// </summary>
        IUndoEngineProvider UndoEngineProvider { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the provider of the undo engine used by this container.
        /// </summary>
        /// <param name="undoProvider">
        /// The new undo engine provider.
        /// </param>
        void SetUndoEngineProvider(IUndoEngineProvider undoProvider);
        #endregion
    } // LORVIVIO.Editor.Model.IUndoEngineContainerProvider {Interface}
} // LORVIVIO.Editor.Model {Namespace}
