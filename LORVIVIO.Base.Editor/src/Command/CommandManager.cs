using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Keeps the undo/redo history of the models registered with it. Models hand their commands
    /// to <see cref="NotifyCommand"/> (bound by <see cref="ModelCommandManagerPair"/>); Undo and
    /// Redo write the recorded values back and restore each model's modified state.
    /// </summary>
    public class CommandManager
    {
        #region Nested Types
        /// <summary>
        /// A recorded command and the registered model it came through.
        /// </summary>
        private sealed class Entry
        {
            public IUndoRedoCommand Command;
            public IModel Model;
        }
        #endregion // Nested Types

        #region Member Data
        /// <summary>
        /// Commands that can be undone, the most recent on top.
        /// </summary>
        private readonly Stack<Entry> m_undoStack = new Stack<Entry>();

        /// <summary>
        /// Commands that have been undone and can be redone, the most recently undone on top.
        /// </summary>
        private readonly Stack<Entry> m_redoStack = new Stack<Entry>();

        /// <summary>
        /// Each registered model's modified state before the oldest command in the history.
        /// </summary>
        private readonly Dictionary<IModel, bool> m_initialStates = new Dictionary<IModel, bool>();

        /// <summary>
        /// Set while an undo or redo is being applied; changes made then are not recorded.
        /// </summary>
        private bool m_isApplying;
        #endregion // Member Data

        #region Public Methods
        /// <summary>
        /// Registers a model whose commands this manager keeps. Its current modified state is the
        /// state that undoing every command returns it to, and saving it (IsModified set to false)
        /// moves that clean point to the current position in the history.
        /// </summary>
        public void RegisterModel(IModel model)
        {
            if (m_initialStates.ContainsKey(model))
                return;

            m_initialStates[model] = model.IsModified;
            model.ModifiedStateChanged += OnModelModifiedStateChanged;
        }

        /// <summary>
        /// Undoes the most recent command.
        /// </summary>
        /// <returns>False when there is nothing to undo.</returns>
        public bool Undo()
        {
            if (m_undoStack.Count == 0)
                return false;

            Entry entry = m_undoStack.Pop();
            m_isApplying = true;
            try
            {
                Apply(entry.Command, true);
                entry.Model.IsModified = GetCurrentState(entry.Model);
            }
            finally
            {
                m_isApplying = false;
            }
            m_redoStack.Push(entry);
            return true;
        }

        /// <summary>
        /// Redoes the most recently undone command.
        /// </summary>
        /// <returns>False when there is nothing to redo.</returns>
        public bool Redo()
        {
            if (m_redoStack.Count == 0)
                return false;

            Entry entry = m_redoStack.Pop();
            m_isApplying = true;
            try
            {
                Apply(entry.Command, false);
                entry.Model.IsModified = entry.Command.ModifiedState;
            }
            finally
            {
                m_isApplying = false;
            }
            m_undoStack.Push(entry);
            return true;
        }
        #endregion // Public Methods

        #region Internal Methods
        /// <summary>
        /// Records a command issued by a registered model. A new command ends the redo history. A
        /// collapsable property change on the same model and property as the most recent command
        /// merges into it, keeping that command's previous value.
        /// </summary>
        /// <param name="sender">The registered model the command came through.</param>
        /// <param name="command">The command.</param>
        /// <param name="collapsable">Whether the command may merge into the previous one.</param>
        internal void NotifyCommand(object sender, IUndoRedoCommand command, bool collapsable)
        {
            // Listeners reacting to an undo/redo must not rewrite the history being walked.
            if (m_isApplying)
                return;

            m_redoStack.Clear();

            IAtomicUndoRedoCommand atomic = command as IAtomicUndoRedoCommand;
            if (collapsable && atomic != null && m_undoStack.Count > 0)
            {
                IAtomicUndoRedoCommand top = m_undoStack.Peek().Command as IAtomicUndoRedoCommand;
                if (top != null && top.Sender == atomic.Sender &&
                    top.Property.Name == atomic.Property.Name &&
                    top.Property.DeclaringType == atomic.Property.DeclaringType)
                {
                    m_undoStack.Pop();
                    command = new AtomicUndoRedoCommand(atomic.Sender, atomic.Property, atomic.Setter, top.PreviousValue, atomic.NewValue);
                    command.ModifiedState = atomic.ModifiedState;
                }
            }

            m_undoStack.Push(new Entry() { Command = command, Model = sender as IModel });
        }
        #endregion // Internal Methods

        #region Private Methods
        /// <summary>
        /// The modified state a model has at the current position of the history: that of its
        /// most recent command still on the undo stack, else its state before the history.
        /// </summary>
        private bool GetCurrentState(IModel model)
        {
            Entry entry = m_undoStack.FirstOrDefault(e => e.Model == model);
            if (entry != null)
                return entry.Command.ModifiedState;

            bool state;
            return m_initialStates.TryGetValue(model, out state) && state;
        }

        /// <summary>
        /// Writes a command's values back: the previous values when undoing, the new values when
        /// redoing. Composite commands apply their children newest first on undo and oldest first
        /// on redo.
        /// </summary>
        private static void Apply(IUndoRedoCommand command, bool undo)
        {
            IAtomicUndoRedoCommand atomic = command as IAtomicUndoRedoCommand;
            if (atomic != null)
            {
                object oldValue = undo ? atomic.NewValue : atomic.PreviousValue;
                object newValue = undo ? atomic.PreviousValue : atomic.NewValue;
                atomic.Setter(newValue);
                atomic.Sender.SendPropertyChangedEvent(
                    new UndoPropertyChangedEventArgs(atomic.Sender, atomic.Property.Name, oldValue, newValue));
                return;
            }

            ICompositeUndoRedoCommand composite = command as ICompositeUndoRedoCommand;
            if (composite != null)
            {
                IEnumerable<IUndoRedoCommand> children = composite.Children;
                foreach (IUndoRedoCommand child in (undo ? children : children.Reverse()).ToList())
                    Apply(child, undo);

                CompositeUndoRedoCommand block = composite as CompositeUndoRedoCommand;
                if (block != null && block.Model != null)
                    block.Model.SendCompositePropertyChangedEvent(new EditorCompositeChangedEventArgs(block.Model, composite));
            }
        }

        /// <summary>
        /// A registered model was saved (its modified state cleared outside an undo/redo): the
        /// current position becomes its clean point, every other position is modified.
        /// </summary>
        private void OnModelModifiedStateChanged(IModel model, ModifiedStateChangedEventArgs e)
        {
            if (m_isApplying || e.IsModified)
                return;

            Entry current = m_undoStack.FirstOrDefault(entry => entry.Model == model);
            foreach (Entry entry in m_undoStack.Concat(m_redoStack).Where(entry => entry.Model == model))
                entry.Command.ModifiedState = (entry != current);
            m_initialStates[model] = (current != null);
        }
        #endregion // Private Methods
    } // CommandManager
} // LORVIVIO.Base.Editor.Command
