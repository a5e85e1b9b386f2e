using System;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Groups the changes recorded while it is alive into a single undo step. Dispose it (with a
    /// using block) to close the step. A null engine makes it do nothing.
    /// </summary>
    public sealed class UndoRedoBatch : IDisposable
    {
        #region Fields
        private UndoEngine _engine;
        #endregion

        #region Constructors
        /// <summary>
        /// Opens a batch on the specified undo engine.
        /// </summary>
        /// <param name="engine">The engine recording the changes; may be null.</param>
        public UndoRedoBatch(UndoEngine engine)
            : this(engine, null)
        {
        }

        /// <summary>
        /// Opens a named batch on the specified undo engine.
        /// </summary>
        /// <param name="engine">The engine recording the changes; may be null.</param>
        /// <param name="name">The name of the step.</param>
        public UndoRedoBatch(UndoEngine engine, string name)
        {
            _engine = engine;
            this.Name = name;
            _engine?.BeginBatch();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the name given to the step.
        /// </summary>
        public string Name { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Closes the batch.
        /// </summary>
        public void Dispose()
        {
            _engine?.EndBatch();
            _engine = null;
        }
        #endregion
    } // LORVIVIO.Editor.Model.UndoRedoBatch {Class}
} // LORVIVIO.Editor.Model {Namespace}
