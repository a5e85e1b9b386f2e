using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.SharedCommands
{
    /// <summary>
    /// The shared commands of window and dialog chrome: the title bar buttons and the
    /// confirm and cancel actions of dialogs.
    /// </summary>
    public static class SolvitraViewCommands
    {
        #region Fields
        /// <summary>
        /// The category the commands are listed under.
        /// </summary>
        private const string Category = "View";

        /// <summary>
        /// Guards the creation of the commands.
        /// </summary>
        private static readonly object _lock = new object();

        private static SolvitraRoutedCommand _cancelDialog;
        private static SolvitraRoutedCommand _closeWindow;
        private static SolvitraRoutedCommand _confirmDialog;
        private static SolvitraRoutedCommand _maximiseWindow;
        private static SolvitraRoutedCommand _minimiseWindow;
        private static SolvitraRoutedCommand _restoreWindow;
        private static SolvitraRoutedCommand _showHelpFromTitleBar;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the command that cancels a dialog; Escape runs it.
        /// </summary>
        public static SolvitraRoutedCommand CancelDialog
        {
            get { return Ensure(ref _cancelDialog, "CancelDialog", "Cancels the dialog.", new KeyGesture(Key.Escape)); }
        }

        /// <summary>
        /// Gets the command that closes a window.
        /// </summary>
        public static SolvitraRoutedCommand CloseWindow
        {
            get { return Ensure(ref _closeWindow, "CloseWindow", "Closes the window."); }
        }

        /// <summary>
        /// Gets the command that confirms a dialog.
        /// </summary>
        public static SolvitraRoutedCommand ConfirmDialog
        {
            get { return Ensure(ref _confirmDialog, "ConfirmDialog", "Confirms the dialog."); }
        }

        /// <summary>
        /// Gets the command that maximises a window.
        /// </summary>
        public static SolvitraRoutedCommand MaximiseWindow
        {
            get { return Ensure(ref _maximiseWindow, "MaximiseWindow", "Maximises the window."); }
        }

        /// <summary>
        /// Gets the command that minimises a window.
        /// </summary>
        public static SolvitraRoutedCommand MinimiseWindow
        {
            get { return Ensure(ref _minimiseWindow, "MinimiseWindow", "Minimises the window."); }
        }

        /// <summary>
        /// Gets the command that restores a maximised or minimised window.
        /// </summary>
        public static SolvitraRoutedCommand RestoreWindow
        {
            get { return Ensure(ref _restoreWindow, "RestoreWindow", "Restores the window."); }
        }

        /// <summary>
        /// Gets the command of the title bar's help button.
        /// </summary>
        public static SolvitraRoutedCommand ShowHelpFromTitleBar
        {
            get { return Ensure(ref _showHelpFromTitleBar, "ShowHelpFromTitleBar", "Shows the help for the window."); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Creates a command the first time it is asked for.
        /// </summary>
        private static SolvitraRoutedCommand Ensure(
            ref SolvitraRoutedCommand field, string name, string description, params InputGesture[] gestures)
        {
            lock (_lock)
            {
                if (field == null)
                {
                    field = new SolvitraRoutedCommand(
                        name,
                        typeof(SolvitraViewCommands),
                        new InputGestureCollection(gestures),
                        Category,
                        description,
                        (BitmapSource)null);
                }

                return field;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.SharedCommands.SolvitraViewCommands {Class}
} // LORVIVIO.Editor.SharedCommands {Namespace}
