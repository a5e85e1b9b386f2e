using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI
{
    /// <summary>
    /// Provides a list of window commands.
    /// </summary>
    public class WindowCommands
    {
        #region Fields

        /// <summary>
        /// The value that represents the close window command.
        /// </summary>
        public static readonly RoutedCommand CloseWindowCmd = Create();

        /// <summary>
        /// The value that represents the maximise window command.
        /// </summary>
        public static readonly RoutedCommand MaximiseWindowCmd = Create();

        /// <summary>
        /// The value that represents the minimise window command.
        /// </summary>
        public static readonly RoutedCommand MinimiseWindowCmd = Create();

        /// <summary>
        /// The value that represents the restore window command.
        /// </summary>
        public static readonly RoutedCommand RestoreWindowCmd = Create();

        /// <summary>
        /// The value that represents the show help window command.
        /// </summary>
        public static readonly RoutedCommand ShowWindowHelpCmd = Create();
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new routed command object using the name string to give it its
        /// identifiable name.
        /// </summary>
        /// <param name="name">
        /// The name of the command to create. This will be stripped of the 'Cmd' string
        /// at the end to make the name that is given to the command.
        /// </param>
        /// <returns>The newly created <see cref="RoutedCommand"/> object.</returns>
        private static RoutedCommand Create([CallerMemberName]string name = "")
        {
            // CallerMemberName makes name the field being initialised, so "CloseWindowCmd" becomes
            // "CloseWindow". Every field calling this must end in a three-letter suffix, and a
            // name shorter than three characters makes Substring throw during type initialisation.
            return new RoutedCommand(name.Substring(0, name.Length - 3), typeof(WindowCommands));
        }
        #endregion
    } // LORVIVIO.Editor.UI.WindowCommands {Class}
} // LORVIVIO.Editor.UI {Namespace}
