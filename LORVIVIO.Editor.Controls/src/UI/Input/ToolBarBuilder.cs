using System;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a context for adding items to a tool bar.
    /// </summary>
    /// <remarks>
    /// This is a base class due to the priority system so to compensate for this we provide a
    /// mechanism to check against the last priority so priority = Next will actually contain the
    /// ordering throughout that tool bar.
    /// </remarks>
    public abstract class ToolBarBuilder
    {
        /// <summary>
        /// The container that contains the tool bar this builder works on.
        /// </summary>
        private readonly IHasToolBarContainer _container;

        /// <summary>
        /// The data that represents the tool bar.
        /// </summary>
        private readonly ToolBarItemData _data;

        /// <summary>
        /// The priority that will be used when the next item is to be added; this is used when
        /// passing <see cref="UInt16.MaxValue"/>.
        /// </summary>
        private ushort _nextPriority;

        /// <summary>
        /// The container item that represents the main tool bar.
        /// </summary>
        private ContainerToolBar _toolBar;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBarBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains the tool bar this builder works on.
        /// </param>
        /// <param name="data">
        /// The data that represents the tool bar.
        /// </param>
        protected ToolBarBuilder(IHasToolBarContainer container, ToolBarItemData data)
        {
            _container = container;
            // The tool bar itself is not added yet; it is created with the first item, so a
            // builder that never adds anything leaves no empty tool bar.
            _data = data;
        }

        /// <summary>
        /// Adds an executable item to the tool bar.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the executable item.
        /// </param>
        public void Add(PrioritizedExecutableItemData data)
        {
            // The counter moves one past this item's priority, e.g. 3 leaves 4 for the next item
            // added without one; 65535 keeps it at 65535.
            ResolveNextPriority(data.Priority);
            // This must run before the add below, since _toolBar is null until the first item.
            EnsureToolBarHasBeenAddedToContainer();
            AddToContainer(data);
        }

        /// <summary>
        /// Adds an executable item to the tool bar.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the executable item.
        /// </param>
        public void Add(ExecutableItemData data)
        {
            // Only the priority is filled in from the counter; all other values come from data.
            Add(new PrioritizedExecutableItemData(_nextPriority, data));
        }

        /// <summary>
        /// Adds a executable item to the tool bar.
        /// </summary>
        /// <param name="command">
        /// The command this tool bar item will execute.
        /// </param>
        /// <param name="text">
        /// The text to display on this item.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this item starts a new group.
        /// </param>
        public void Add(ICommand command, string text, bool startsGroup = false)
        {
            PrioritizedExecutableItemData data = new PrioritizedExecutableItemData
            {
                Command = command,
                Priority = _nextPriority,
                StartsGroup = startsGroup,
                Text = text
            };

            Add(data);
        }

        /// <summary>
        /// Adds an item to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the new item.
        /// </param>
        private void AddToContainer(PrioritizedExecutableItemData data)
        {
            _container.Add(_toolBar, data);
        }

        /// <summary>
        /// Inserts a tool bar into the container if it hasn't already been added.
        /// </summary>
        private void EnsureToolBarHasBeenAddedToContainer()
        {
            if (_toolBar != null)
            {
                return;
            }

            // The container returns an existing tool bar with the same name when there is one, so
            // builders with equal names share a single tool bar.
            _toolBar = _container.Add(_data);
        }

        /// <summary>
        /// If the specified priority is <see cref="UInt16.MaxValue"/> this will switch the
        /// priority to the next item.
        /// </summary>
        /// <param name="priority">
        /// The current priority value.
        /// </param>
        private void ResolveNextPriority(ushort priority)
        {
            ushort newPriority = UInt16.MaxValue;
            if (priority != UInt16.MaxValue)
            {
                // MaxValue is excluded above, so the increment cannot wrap.
                newPriority = (ushort)(priority + 1);
            }

            _nextPriority = newPriority;
        }
    }
}
