using System;
using System.Windows.Input;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a executable item within the container, that can be executed by a user.
    /// </summary>
    public class ContainerExecutableItem : CommandContainerItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerExecutableItem"/> class.
        /// </summary>
        /// <param name="data">
        /// The executable item data.
        /// </param>
        internal ContainerExecutableItem(PrioritizedExecutableItemData data)
            : base(data.Text)
        {
            // Text, icon, priority and grouping are only carried; just Command and
            // CommandParameter identify the item.
            Command = data.Command;
            CommandParameter = data.CommandParameter;
            Icon = data.Icon;
            Priority = data.Priority;
            StartsGroup = data.StartsGroup;
        }

        /// <summary>
        /// Gets the command this menu item will execute.
        /// </summary>
        public ICommand Command { get; }

        /// <summary>
        /// Gets the parameter associated with the command.
        /// </summary>
        public object CommandParameter { get; }

        /// <summary>
        /// Gets or sets the icon that represents the container.
        /// </summary>
        public ImageMoniker? Icon { get; set; }

        /// <summary>
        /// Gets the priority of the item.
        /// </summary>
        public ushort Priority { get; }

        /// <summary>
        /// Gets a value indicating whether this item starts a new group.
        /// </summary>
        public bool StartsGroup { get; }

        /// <summary>
        /// Checks to see whether the specified item is equivalent to this one.
        /// </summary>
        /// <param name="item">
        /// The item to check to see if is equivalent to this one.
        /// </param>
        /// <returns>
        /// True if the item is equivalent; otherwise false.
        /// </returns>
        internal override bool IsEquivalent(CommandContainerItem item)
        {
            if (item is ContainerExecutableItem executableItem)
            {
                // Adding the same command and parameter twice therefore keeps the first item
                // together with its text and priority.
                return IsEquivalent(executableItem);
            }

            return false;
        }

        /// <summary>
        /// Checks to see whether the specified key matches this object.
        /// </summary>
        /// <param name="key">
        /// THe key to check to see whether it matches this object.
        /// </param>
        /// <returns>
        /// True if the key matches this object; otherwise false.
        /// </returns>
        internal override bool IsMatch(CommandContainerItemKey key)
        {
            // The type check is exact, so sub menu and tool bar keys never match here even though
            // their command is null. A key that ignores the parameter matches every item with the
            // command.
            return key.ContainerType == typeof(ContainerExecutableItem) && HasCommand(key.Command)
                && (key.IgnoreCommandParameter || HasParameter(key.Parameter));
        }

        /// <summary>
        /// Checks to see whether this item has the specified command.
        /// </summary>
        /// <param name="command">
        /// The command to check.
        /// </param>
        /// <returns>
        /// True if this instance has the matching command; otherwise false.
        /// </returns>
        private bool HasCommand(ICommand command)
        {
            // Equality on an interface type is reference equality, so two distinct command
            // instances never match even if they behave alike.
            return Command == command;
        }

        /// <summary>
        /// Checks to see whether this item has the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The parameter to check.
        /// </param>
        /// <returns>
        /// True if this instance has the matching parameter; otherwise false.
        /// </returns>
        private bool HasParameter(object parameter)
        {
            // Object.Equals treats two nulls as equal and otherwise uses the parameter's own
            // Equals, so value-equal parameters such as equal strings match.
            return Object.Equals(CommandParameter, parameter);
        }

        /// <summary>
        /// Checks to see whether the specified item is equivalent to this one.
        /// </summary>
        /// <param name="executableItem">
        /// The item to check to see if is equivalent to this one.
        /// </param>
        /// <returns>
        /// True if the item is equivalent; otherwise false.
        /// </returns>
        private bool IsEquivalent(ContainerExecutableItem executableItem)
        {
            return HasCommand(executableItem.Command) && HasParameter(executableItem.CommandParameter);
        }
    }
}
