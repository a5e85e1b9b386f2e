namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Interface that defines the methods that the Model class uses
    /// internally to create CompositeUndoRedoCommands for ModelElements
    /// that are currently in Batch mode
    /// </summary>
    internal interface IModelUndoRedoProperties
    {
        /// <summary>
        /// Call to start a new composite undo/redo block using the supplied tag
        /// </summary>
        /// <param name="tag"></param>
        void StartUndoRedoBlock(string tag);

        /// <summary>
        /// Call to finish of the currently active undo/redo block
        /// </summary>
        void FinishUndoRedoBlock();
    }
}
