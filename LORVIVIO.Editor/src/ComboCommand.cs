namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a command that will be used to populate UI elements such as buttons.
    /// </summary>
    public abstract class ComboCommand : MultiCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComboCommand"/> class.
        /// </summary>
        protected ComboCommand()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the items contained within this command can be
        /// selected (instead of a toggle).
        /// </summary>
        public override bool CanItemsBeSelected
        {
            // Items are selected rather than toggled, as in a combo box.
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating which selection mode the command should use.
        /// </summary>
        public override MultiCommandSelectionMode SelectionMode
        {
            // Only one item can be selected at a time.
            get { return MultiCommandSelectionMode.Single; }
        }
    } // LORVIVIO.Editor.ComboCommand {Class}
} // LORVIVIO.Editor {Namespace}
