using System;

namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Small wrapper class that allows the following pattern to be safely used:
    /// 
    ///  using (new BatchUndoRedoBlock(model))
    ///  {
    ///      // All changes made to the model here are undone and redone as one step...
    ///  }
    /// 
    /// A model that does not keep undo/redo blocks is left untouched, and Dispose then does nothing.
    /// </summary>
    public class BatchUndoRedoBlock : IDisposable
    {
        #region Properties
        /// <summary>
        /// The model the block is open on; null once the block is closed.
        /// </summary>
        private IModelUndoRedoProperties Model { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Opens an undo/redo block on the model.
        /// </summary>
        /// <param name="model">The model whose changes are batched.</param>
        public BatchUndoRedoBlock(IModel model)
        {
            if (model is IModelUndoRedoProperties)
            {
                this.Model = model as IModelUndoRedoProperties;
                // No tag: the block shows the tag of its first change.
                this.Model.StartUndoRedoBlock(null);
            }
        }
        #endregion // Constructor(s)

        #region IDisposable Method
        /// <summary>
        /// Closes the block. A second call does nothing, so it cannot close an outer block.
        /// </summary>
        public void Dispose()
        {
            if (this.Model != null)
            {
                this.Model.FinishUndoRedoBlock();
                this.Model = null;
            }
        }
        #endregion // IDisposable Method
    } // BatchUndoRedoBlock
} // LORVIVIO.Base.Editor.Command
