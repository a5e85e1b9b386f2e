using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Records the changes made to a model and its collections so they can be undone and redone.
    /// Changes made inside an <see cref="UndoRedoBatch"/> are undone and redone as one step.
    /// </summary>
    public class UndoEngine
    {
        #region Fields
        /// <summary>
        /// The changes of the batch being built, or null when no batch is open.
        /// </summary>
        private BatchChange _currentBatch;

        /// <summary>
        /// The number of batches currently open (batches can nest).
        /// </summary>
        private int _batchDepth;

        /// <summary>
        /// The steps that can be redone, most recent on top.
        /// </summary>
        private readonly Stack<IChange> _redoStack = new Stack<IChange>();

        /// <summary>
        /// The steps that can be undone, most recent on top.
        /// </summary>
        private readonly Stack<IChange> _undoStack = new Stack<IChange>();
        #endregion

        #region Events
        /// <summary>
        /// Occurs after a change has been recorded, undone or redone.
        /// </summary>
        public event EventHandler<ChangeObjectEventArgs> ChangeEvent;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether there is a step that can be redone.
        /// </summary>
        public bool CanRedo
        {
            get { return _redoStack.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether there is a step that can be undone.
        /// </summary>
        public bool CanUndo
        {
            get { return _undoStack.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the engine is currently undoing or redoing a step.
        /// Changes made while this is true are not recorded.
        /// </summary>
        public bool PerformingEvent { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Records the specified change as a new undo step (or adds it to the open batch) and
        /// clears the redo history.
        /// </summary>
        /// <param name="change">
        /// The change that has just been made.
        /// </param>
        public void CreateUndoEvent(IChange change)
        {
            if (change == null)
            {
                throw new SmartArgumentNullException(() => change);
            }

            if (this.PerformingEvent)
            {
                return;
            }

            if (_currentBatch != null)
            {
                _currentBatch.Changes.Add(change);
            }
            else
            {
                _undoStack.Push(change);
            }

            _redoStack.Clear();
            this.OnChangeEvent(change, UndoEngineChangeEventReason.Performed);
        }

        /// <summary>
        /// Records the change of a property value on the specified model.
        /// </summary>
        /// <param name="oldValue">The value before the change.</param>
        /// <param name="newValue">The value after the change.</param>
        /// <param name="model">The object whose property changed.</param>
        /// <param name="name">The name of the property.</param>
        public void CreateUndoEvent<T>(T oldValue, T newValue, NotifyPropertyChangedBase model, string name)
        {
            this.CreateUndoEvent(new FieldChange<T>(oldValue, newValue, model, name));
        }

        /// <summary>
        /// Reverts the most recent step and makes it available to <see cref="Redo"/>.
        /// </summary>
        /// <returns>True if a step was undone; otherwise false.</returns>
        public bool Undo()
        {
            if (_undoStack.Count == 0 || _currentBatch != null)
            {
                return false;
            }

            IChange change = _undoStack.Pop();
            this.Perform(change.Undo);
            _redoStack.Push(change);
            this.OnChangeEvent(change, UndoEngineChangeEventReason.Undo);
            return true;
        }

        /// <summary>
        /// Applies again the most recently undone step.
        /// </summary>
        /// <returns>True if a step was redone; otherwise false.</returns>
        public bool Redo()
        {
            if (_redoStack.Count == 0 || _currentBatch != null)
            {
                return false;
            }

            IChange change = _redoStack.Pop();
            this.Perform(change.Redo);
            _undoStack.Push(change);
            this.OnChangeEvent(change, UndoEngineChangeEventReason.Redo);
            return true;
        }

        /// <summary>
        /// Opens a batch; the changes recorded until the matching <see cref="EndBatch"/> form a
        /// single step.
        /// </summary>
        internal void BeginBatch()
        {
            if (_batchDepth++ == 0)
            {
                _currentBatch = new BatchChange();
            }
        }

        /// <summary>
        /// Closes a batch opened with <see cref="BeginBatch"/>; closing the outermost one
        /// records its changes as one step.
        /// </summary>
        internal void EndBatch()
        {
            if (_batchDepth == 0 || --_batchDepth > 0)
            {
                return;
            }

            BatchChange batch = _currentBatch;
            _currentBatch = null;
            if (batch.Changes.Count > 0)
            {
                _undoStack.Push(batch);
            }
        }

        /// <summary>
        /// Runs the specified undo or redo action with recording switched off.
        /// </summary>
        private void Perform(Action action)
        {
            this.PerformingEvent = true;
            try
            {
                action();
            }
            finally
            {
                this.PerformingEvent = false;
            }
        }

        /// <summary>
        /// Tells the change's listeners why it has reached them and raises
        /// <see cref="ChangeEvent"/>.
        /// </summary>
        private void OnChangeEvent(IChange change, UndoEngineChangeEventReason reason)
        {
            IChangeEventArgs args = change.CreateChangeArguments();
            if (args != null)
            {
                args.Reason = reason;
            }

            this.ChangeEvent?.Invoke(this, new ChangeObjectEventArgs(change));
        }
        #endregion

        #region Classes
        /// <summary>
        /// The changes of one batch, undone in reverse order and redone in order.
        /// </summary>
        private class BatchChange : ChangeBase
        {
            public readonly List<IChange> Changes = new List<IChange>();

            public override void Redo()
            {
                foreach (IChange change in this.Changes)
                {
                    change.Redo();
                }
            }

            public override void Undo()
            {
                for (int i = this.Changes.Count - 1; i >= 0; i--)
                {
                    this.Changes[i].Undo();
                }
            }
        }
        #endregion
    } // LORVIVIO.Editor.Model.UndoEngine {Class}
} // LORVIVIO.Editor.Model {Namespace}
