using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// The commands of the menu and tool bar customisation views.
    /// </summary>
    public static class CustomViewCommands
    {
        #region Fields
        /// <summary>
        /// The category the commands are listed under.
        /// </summary>
        private const string Category = "Customise";

        /// <summary>
        /// Guards the creation of the commands.
        /// </summary>
        private static readonly object _lock = new object();

        private static SolvitraRoutedCommand _addCommand;
        private static SolvitraRoutedCommand _addNewMenu;
        private static SolvitraRoutedCommand _addNewToolbar;
        private static SolvitraRoutedCommand _delete;
        private static SolvitraRoutedCommand _moveDown;
        private static SolvitraRoutedCommand _moveUp;
        private static SolvitraRoutedCommand _reset;
        private static SolvitraRoutedCommand _cancelCommandSelection;
        private static SolvitraRoutedCommand _confirmCommandSelection;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the command that adds a command to the selected container.
        /// </summary>
        public static SolvitraRoutedCommand AddCommand
        {
            get { return Ensure(ref _addCommand, "AddCommand", "Adds a command to the selected container."); }
        }

        /// <summary>
        /// Gets the command that adds a new menu to the selected container.
        /// </summary>
        public static SolvitraRoutedCommand AddNewMenu
        {
            get { return Ensure(ref _addNewMenu, "AddNewMenu", "Adds a new menu to the selected container."); }
        }

        /// <summary>
        /// Gets the command that adds a new tool bar.
        /// </summary>
        public static SolvitraRoutedCommand AddNewToolbar
        {
            get { return Ensure(ref _addNewToolbar, "AddNewToolbar", "Adds a new tool bar."); }
        }

        /// <summary>
        /// Gets the command that deletes the selected item.
        /// </summary>
        public static SolvitraRoutedCommand Delete
        {
            get { return Ensure(ref _delete, "Delete", "Deletes the selected item."); }
        }

        /// <summary>
        /// Gets the command that moves the selected item down.
        /// </summary>
        public static SolvitraRoutedCommand MoveDown
        {
            get { return Ensure(ref _moveDown, "MoveDown", "Moves the selected item down."); }
        }

        /// <summary>
        /// Gets the command that moves the selected item up.
        /// </summary>
        public static SolvitraRoutedCommand MoveUp
        {
            get { return Ensure(ref _moveUp, "MoveUp", "Moves the selected item up."); }
        }

        /// <summary>
        /// Gets the command that resets the selected container to its original items.
        /// </summary>
        public static SolvitraRoutedCommand Reset
        {
            get { return Ensure(ref _reset, "Reset", "Resets the selected container to its original items."); }
        }

        /// <summary>
        /// Gets the command that closes the window without adding a command.
        /// </summary>
        public static SolvitraRoutedCommand CancelCommandSelection
        {
            get { return Ensure(ref _cancelCommandSelection, "CancelCommandSelection", "Closes the window without adding a command."); }
        }

        /// <summary>
        /// Gets the command that adds the selected command.
        /// </summary>
        public static SolvitraRoutedCommand ConfirmCommandSelection
        {
            get { return Ensure(ref _confirmCommandSelection, "ConfirmCommandSelection", "Adds the selected command."); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Creates a command the first time it is asked for.
        /// </summary>
        private static SolvitraRoutedCommand Ensure(ref SolvitraRoutedCommand field, string name, string description)
        {
            lock (_lock)
            {
                if (field == null)
                {
                    field = new SolvitraRoutedCommand(
                        name, typeof(CustomViewCommands), new InputGestureCollection(), Category, description, (BitmapSource)null);
                }

                return field;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Customisation.CustomViewCommands {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}
