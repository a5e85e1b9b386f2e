using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.Command
{
    public class cCommandManager
    {
        #region Events

        /// <summary>
        /// These are public delegate fields, not events, so any holder can overwrite or invoke
        /// them. Using = instead of += drops the existing handlers.
        /// </summary>
        public EventHandler<cCommandEventArgs> CommandDoneEvent;
        public EventHandler<cCommandEventArgs> CommandUndoneEvent;
        #endregion // Events

        #region Properties and Associated Member Data
        public Stack<iCommand> DoneStack
        {
            get { return m_stkDoneStack; }
            private set { m_stkDoneStack = value; }
        }

        public Stack<iCommand> UndoneStack
        {
            get { return m_stkUndoneStack; }
            private set { m_stkUndoneStack = value; }
        }
        #endregion

        #region Class members and constructor
        private Stack<iCommand> m_stkDoneStack;
        private Stack<iCommand> m_stkUndoneStack;
        
        public cCommandManager()
        {
            DoneStack = new Stack<iCommand>();
            UndoneStack = new Stack<iCommand>();
        }
        #endregion

        #region Done
        /// <summary>
        /// Exceptions from Do or from CommandDoneEvent handlers are swallowed. A command that
        /// throws is neither pushed nor reported, and the caller gets no signal.
        /// </summary>
        public void Do(iCommand command)
        {
            try
            {
                command.Do();
                
                // Only add to undo stack if the command can undo itself.
                if (command.CanUndo)
                {
                    // A new undoable action makes the redo history invalid. Commands that cannot
                    // undo leave both stacks as they are.
                    ClearRedoStack();
                    DoneStack.Push(command);
                }
                
                // Emit Event
                if (null != CommandDoneEvent)
                    CommandDoneEvent(this, new cCommandEventArgs(command));
            }
            catch (exCommandException)
            {
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Undo
        public void Undo()
        {
            try
            {
                // Peek on an empty stack throws InvalidOperationException, which is caught, so Undo
                // with nothing to undo does nothing. If command.Undo throws, the command stays on
                // the done stack.
                iCommand command = DoneStack.Peek();
                command.Undo();
                DoneStack.Pop();
                UndoneStack.Push(command);

                // Emit Event
                if (null != CommandUndoneEvent)
                    CommandUndoneEvent(this, new cCommandEventArgs(command));
            }
            catch (exCommandException)
            {
            }
            catch (Exception)
            {
            }
        }

        public iCommand GetNextUndoCommand()
        {
            if (!CanUndo())
                return (null);

            return (DoneStack.Peek());
        }

        public Boolean CanUndo()
        {
            return (DoneStack.Count > 0);
        }

        /// <summary>
        /// Clears the undo stack.  This doesn't undo anything but just effectively forgets about the undo's.
        /// </summary>
        public void ClearUndoStack()
        {
            // This leaves the redo stack as it is.
            DoneStack.Clear();
        }
        #endregion

        #region Redo
        public void Redo()
        {
            try
            {
                // On an empty stack this does nothing, in the same way as Undo. Redo raises
                // CommandDoneEvent, so listeners cannot tell a redo from a first Do except through
                // cCommandEventArgs.Command.State.
                iCommand command = UndoneStack.Peek();
                command.Redo();
                UndoneStack.Pop();
                DoneStack.Push(command);

                // Emit Event
                if (null != CommandDoneEvent)
                    CommandDoneEvent(this, new cCommandEventArgs(command));
            }
            catch (exCommandException)
            {
            }
            catch (Exception)
            {
            }
        }

        public iCommand GetNextRedoCommand()
        {
            if (!CanRedo())
                return (null);

            return (UndoneStack.Peek());
        }

        public Boolean CanRedo()
        {
            return (UndoneStack.Count > 0);
        }

        /// <summary>
        /// Clears the redo stack.  This happens as a result of a command that wasn't redone after an undo
        /// </summary>
        public void ClearRedoStack()
        {
            UndoneStack.Clear();
        }
        #endregion
    }

    /// <summary>
    /// Summary description for cCommandEventArgs.
    /// </summary>
    public class cCommandEventArgs
        : EventArgs
    {
        #region Properties and Associated Member Data
        /// <summary>
        /// Command Event Message
        /// </summary>
        public iCommand Command
        {
            get { return m_Command; }
            private set { m_Command = value; }
        }
        private iCommand m_Command;
        #endregion

        #region Constructor(s)
        public cCommandEventArgs(iCommand command)
            : base()
        {
            this.Command = command;
        }
        #endregion
    }

} // LORVIVIO.Base.Command namespace
