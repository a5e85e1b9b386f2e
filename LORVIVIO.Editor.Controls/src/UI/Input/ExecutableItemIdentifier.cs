using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides a way to identify a executable item except when its content, priority and header changes.
    /// </summary>
    public readonly struct ExecutableItemIdentifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutableItemIdentifier"/> struct.
        /// </summary>
        /// <param name="command">
        /// The command this menu item will execute.
        /// </param>
        public ExecutableItemIdentifier(ICommand command)
        {
            // Used by the single-command Remove overload: the key built from it matches every item
            // with this command, whatever parameter the item carries.
            Command = command;
            IgnoreCommandParameter = true;
            CommandParameter = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutableItemIdentifier"/> struct.
        /// </summary>
        /// <param name="command">
        /// The command this menu item will execute.
        /// </param>
        /// <param name="commandParameter">
        /// The parameter associated with the command.
        /// </param>
        public ExecutableItemIdentifier(ICommand command, object commandParameter)
        {
            Command = command;
            // Here the parameter takes part in matching through Object.Equals, so passing null
            // matches only items whose parameter is null, unlike the one-argument form.
            IgnoreCommandParameter = false;
            CommandParameter = commandParameter;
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
        /// Gets a value indicating whether to ignore the command parameter when
        /// identifying the executable item.
        /// </summary>
        public bool IgnoreCommandParameter { get; }
    }
}
