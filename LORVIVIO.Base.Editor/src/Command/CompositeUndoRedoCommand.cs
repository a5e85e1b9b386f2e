using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// The commands collected while an undo/redo block was open on a model, undone and redone as
    /// one step.
    /// </summary>
    internal sealed class CompositeUndoRedoCommand : ICompositeUndoRedoCommand
    {
        #region Member Data
        /// <summary>
        /// The tag given when the block was opened.
        /// </summary>
        private readonly string m_tag;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The tag the block was opened with; without one, the tag of the first command in it.
        /// </summary>
        public string Tag
        {
            get
            {
                if (m_tag != null || this.Children.Count == 0)
                    return m_tag;
                // The stack enumerates newest first, so the first command is the last one.
                return this.Children.Last().Tag;
            }
        }

        /// <summary>
        /// The modified state of the model after the block.
        /// </summary>
        public bool ModifiedState { get; set; }

        /// <summary>
        /// The commands of the block, the most recent on top.
        /// </summary>
        public Stack<IUndoRedoCommand> Children { get; private set; }

        /// <summary>
        /// The model the block was opened on.
        /// </summary>
        public IModel Model { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="CompositeUndoRedoCommand"/> class.
        /// </summary>
        public CompositeUndoRedoCommand(IModel model, string tag)
        {
            this.Model = model;
            m_tag = tag;
            this.Children = new Stack<IUndoRedoCommand>();
        }
        #endregion // Constructor(s)
    } // CompositeUndoRedoCommand
} // LORVIVIO.Base.Editor.Command
