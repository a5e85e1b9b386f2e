using System.Windows.Input;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents the commands that can be performed against a window.
    /// </summary>
    public static class WindowCommands
    {
        /// <summary>
        /// The command that clears any theming the user has stated on the window.
        /// </summary>
        public static readonly RoutedCommand ClearRequestedThemeCmd
            = CommandHelper.Create("ClearRequestedThemeCmd");

        /// <summary>
        /// The command that closes a specified window.
        /// </summary>
        public static readonly RoutedCommand CloseWindowCmd = CommandHelper.CreateUI(
            "Close Window", CommandIcon.CloseWindow, new InputGestures("ALT+F4"), "CloseWindowCmd");

        /// <summary>
        /// The command that maximises the windows size.
        /// </summary>
        public static readonly RoutedCommand MaximizeWindowCmd = CommandHelper.CreateUI("Maximize Window",
            CommandIcon.MaximizeWindow, new InputGestures("WIN+up"), "MaximizeWindowCmd");

        /// <summary>
        /// The command that minimizes the windows size.
        /// </summary>
        public static readonly RoutedCommand MinimizeWindowCmd = CommandHelper.CreateUI("Minimize Window",
            CommandIcon.MinimizeWindow, new InputGestures("WIN+down"), "MinimizeWindowCmd");

        /// <summary>
        /// The command that applies a specific theme to the window.
        /// </summary>
        public static readonly RoutedCommand RequestThemeCmd = CommandHelper.Create("RequestThemeCmd");

        /// <summary>
        /// The command that restores the windows state to it's original state.
        /// </summary>
        public static readonly RoutedCommand RestoreWindowCmd = CommandHelper.CreateUI(
            "Restore Window", CommandIcon.RestoreWindow, "RestoreWindowCmd");

        /// <summary>
        /// The command that shows the context help for a given window.
        /// </summary>
        public static readonly RoutedCommand ShowWindowHelpCmd = CommandHelper.CreateUI(
            "Show Context Help", CommandIcon.ShowWindowHelp, new InputGestures("F1"), "ShowWindowHelpCmd");
    }
}
