namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a command that will be used to populate UI elements such as buttons.
    /// </summary>
    public class ButtonCommand : CommandDefinition, ICommandWithParameter
    {
        #region Fields
        /// <summary>
        /// Private field for the <see cref="Command"/> property.
        /// </summary>
        private SolvitraRoutedCommand _command;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonCommand"/> class.
        /// </summary>
        /// <param name="command">
        /// The command the new command definition should represent.
        /// </param>
        public ButtonCommand(SolvitraRoutedCommand command)
        {
            this._command = command;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the command this definition represents.
        /// </summary>
        public override SolvitraRoutedCommand Command
        {
            get { return this._command; }
        }

        /// <summary>
        /// Gets the parameter the command should be executed with.
        /// </summary>
        public virtual object CommandParameter
        {
            // Returns null by default. Derived commands override this to pass a fixed parameter
            // when the button runs.
            get { return null; }
        }

        /// <summary>
        /// Gets the parameter the command should be executed with.
        /// </summary>
        object ICommandWithParameter.CommandParameter
        {
            // This forwards to the virtual property, so overrides also apply when the parameter is
            // read through the interface.
            get { return CommandParameter; }
        }
        #endregion
    } // LORVIVIO.Editor.ButtonCommand {Class}
} // LORVIVIO.Editor {Namespace}
