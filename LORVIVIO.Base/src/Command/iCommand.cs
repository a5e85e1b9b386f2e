using System;

namespace LORVIVIO.Base.Command
{
    /// <summary>
    /// Base interface for Commands.
    /// </summary>
    public abstract class iCommand
    {
        public abstract String Name
        {
            get;
        }

        /// <summary>
        /// A read-only boolean value that determines whether this command can be undone.  It is up to the specific
        /// derived class to implement this correctly.  It is used in the higher level command_manager.Do().
        /// This allows us to ignore commands that cannot be undone such as ones that only change a ui view setting.
        /// </summary>
        public abstract Boolean CanUndo
        {
            get;
        }

        /// <summary>
        /// Current state description
        /// </summary>
        public etCommandState State
        {
            get
            {
                return m_eState;
            }
            // Only the Do, Undo and Redo methods of this base class can change State, so derived
            // classes must call base to keep it accurate.
            private set
            {
                m_eState = value;
            }
        }
        private etCommandState m_eState;

        /// <summary>
        /// Standard constructor
        /// </summary>
        public iCommand()
        {
            m_eState = etCommandState.Created;
        }

        /// <summary>
        /// Overrides should do their own work and then call base, so State only becomes Done once
        /// the work has succeeded. cCommandManager catches any throw, so a failed Do leaves the
        /// command off the stack.
        /// </summary>
        public virtual void Do()
        {
            State = etCommandState.Done;
        }

        public virtual void Undo()
        {
            State = etCommandState.Undone;
        }
      
        public virtual void Redo()
        {
            State = etCommandState.Done;
        }

        /// <summary>
        /// Returns false by default, and nothing in cCommandManager calls it. Merging commands is
        /// left to callers that choose to use it.
        /// </summary>
        public virtual Boolean CollapseWith(iCommand command)
        {
            return (false);
        }
    }

} // LORVIVIO.Base.Command namespace
