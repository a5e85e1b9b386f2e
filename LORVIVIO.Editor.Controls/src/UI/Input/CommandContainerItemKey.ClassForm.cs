/*
 * Describes, as a fixed key, which kind of container item to build for a command entry and with
 * what command, parameter and text. Keys come only from the two Create overloads, because the
 * constructor is private and every property has a private setter. A sub menu identifier yields a
 * ContainerSubMenu key that carries just its display text. An executable identifier yields a
 * ContainerExecutableItem key that carries its command, command parameter and ignore flag.
 */
using System;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a key which can be used to extract a container item from the factory.
    /// </summary>
    public class CommandContainerItemKey
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandContainerItemKey"/> class.
        /// </summary>
        private CommandContainerItemKey()
        {
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the command object associated with this key.
        /// </summary>
        public ICommand Command
        {
            // Null for keys made from a MenuItemIdentifier.
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of container item that should be used for this key.
        /// </summary>
        public Type ContainerType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether the command parameter of the execute identifier
        /// should be ignored.
        /// </summary>
        public bool IgnoreCommandParameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the parameter that is passed to the command when it is executed.
        /// </summary>
        public object Parameter
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the text to display for the associated command.
        /// </summary>
        public string Text
        {
            // Null for keys made from an ExecutableItemIdentifier; only sub menu keys carry text.
            get;
            private set;
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Creates a command container item key for a sub menu item.
        /// </summary>
        /// <param name="id">
        /// The identifier to create the key from.
        /// </param>
        /// <returns>
        /// A command container item key for the specified identifier.
        /// </returns>
        public static CommandContainerItemKey Create(MenuItemIdentifier id)
        {
            // Command and Parameter are null, so code that reads a sub menu key must not invoke
            // Command; only DisplayText and the container type tell one such key from another.
            return new CommandContainerItemKey()
            {
                Command = null,
                Parameter = null,
                IgnoreCommandParameter = false,
                Text = id.DisplayText,
                ContainerType = typeof(ContainerSubMenu)
            };
        }

        /// <summary>
        /// Creates a command container item key for an executable item.
        /// </summary>
        /// <param name="id">
        /// The identifier to create the key from.
        /// </param>
        /// <returns>
        /// A command container item key for the specified identifier.
        /// </returns>
        public static CommandContainerItemKey Create(ExecutableItemIdentifier id)
        {
            // Text stays null here, so a label for an executable item is never taken from this
            // key; the command, its parameter and the ignore flag are copied straight from the
            // identifier.
            return new CommandContainerItemKey()
            {
                Command = id.Command,
                Parameter = id.CommandParameter,
                IgnoreCommandParameter = id.IgnoreCommandParameter,
                Text = null,
                ContainerType = typeof(ContainerExecutableItem)
            };
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Input.CommandContainerItemKey {Class}
} // LORVIVIO.Editor.UI.Input {Namespace}
