using System;
using System.Windows.Input;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// The key that represents a <see cref="CommandContainerItem"/> class instance.
    /// </summary>
    public readonly struct CommandContainerItemKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandContainerItemKey"/> class.
        /// </summary>
        /// <param name="containerType">
        /// The command container item type that the key should represent.
        /// </param>
        /// <param name="text">
        /// The text associated with the key.
        /// </param>
        private CommandContainerItemKey(Type containerType, string text)
        {
            // Text keys carry no command and ignore parameters; only sub menu and tool bar
            // matching reads Text.
            Command = null;
            ContainerType = containerType;
            IgnoreCommandParameter = true;
            Parameter = null;
            Text = text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandContainerItemKey"/> class.
        /// </summary>
        /// <param name="containerType">
        /// The command container item type that the key should represent.
        /// </param>
        /// <param name="command">
        /// The command that the key should represent.
        /// </param>
        private CommandContainerItemKey(Type containerType, ICommand command)
        {
            // Command keys carry no text; with the parameter ignored they match every item for the
            // command.
            Command = command;
            ContainerType = containerType;
            IgnoreCommandParameter = true;
            Parameter = null;
            Text = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandContainerItemKey"/> class.
        /// </summary>
        /// <param name="containerType">
        /// The command container item type that the key should represent.
        /// </param>
        /// <param name="command">
        /// The command that the key should represent.
        /// </param>
        /// <param name="commandParameter">
        /// The command parameter that the key should represent.
        /// </param>
        private CommandContainerItemKey(Type containerType, ICommand command, object commandParameter)
        {
            Command = command;
            ContainerType = containerType;
            // Here the parameter is compared with Object.Equals, so a null parameter matches only
            // items whose parameter is null.
            IgnoreCommandParameter = false;
            Parameter = commandParameter;
            Text = null;
        }

        /// <summary>
        /// Gets the command associated with this key.
        /// </summary>
        public ICommand Command { get; }

        /// <summary>
        /// Gets the command container item type that this key represents.
        /// </summary>
        public Type ContainerType { get; }

        /// <summary>
        /// Gets a value indicating whether to ignore the command parameter when identifying the
        /// executable item.
        /// </summary>
        public bool IgnoreCommandParameter { get; }

        /// <summary>
        /// Gets the command parameter associated with the command.
        /// </summary>
        public object Parameter { get; }

        /// <summary>
        /// Gets the text associated with this key.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="CommandContainerItemKey"/> struct that
        /// represents the specified identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier to create the key for.
        /// </param>
        /// <returns>
        /// The created key instance.
        /// </returns>
        public static CommandContainerItemKey Create(ExecutableItemIdentifier id)
        {
            if (id.Command == null)
            {
                // A null command is only logged; the key is still built and, since commands
                // compare by reference, matches executable items that have no command.
                LogFactory.ApplicationLog.Warning("Attempting to create an executable item without a valid command instance");
            }

            // default(ExecutableItemIdentifier) has this flag false, so it takes the path that
            // also compares the parameter.
            if (id.IgnoreCommandParameter)
            {
                return new CommandContainerItemKey(typeof(ContainerExecutableItem), id.Command);
            }

            return new CommandContainerItemKey(typeof(ContainerExecutableItem), id.Command, id.CommandParameter);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="CommandContainerItemKey"/> struct that
        /// represents the specified identifier.
        /// </summary>
        /// <param name="id">
        /// The identifier to create the key for.
        /// </param>
        /// <returns>
        /// The created key instance.
        /// </returns>
        public static CommandContainerItemKey Create(MenuItemIdentifier id)
        {
            // The exact type ContainerSubMenu keeps text keys from matching tool bars or
            // executable items with the same text.
            return new CommandContainerItemKey(typeof(ContainerSubMenu), id.DisplayText);
        }
    }
}
