using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Docking.Input
{
    /// <summary>
    /// Defines custom commands used by the docking library.
    /// </summary>
    public static class DockingCommands
    {
        /// <summary>
        /// Defines the &quot;Close View&quot; command. This field is read only.
        /// </summary>
        /// <returns>A routed command</returns>
        public static readonly RoutedCommand CloseViewCmd = LORVIVIO.Editor.UI.Input.CommandHelper.CreateUI("Close", "CloseViewCmd");

        /// <summary>
        /// Defines the &quot;Dock View&quot; command. This field is read only.
        /// </summary>
        /// <returns>A routed command</returns>
        public static readonly RoutedCommand DockViewCmd = LORVIVIO.Editor.UI.Input.CommandHelper.CreateUI("Dock", "DockViewCmd");

        /// <summary>
        /// Defines the &quot;Float View&quot; command. This field is read only.
        /// </summary>
        /// <returns>A routed command</returns>
        public static readonly RoutedCommand FloatViewCmd = LORVIVIO.Editor.UI.Input.CommandHelper.CreateUI("Float", "FloatViewCmd");

        /// <summary>
        /// Defines the &quot;Hide Tab&quot; command. This field is read only.
        /// </summary>
        /// <returns>A routed command</returns>
        public static readonly RoutedCommand HideTabCmd = LORVIVIO.Editor.UI.Input.CommandHelper.CreateUI("Hide Tab", "HideTabCmd");

        /// <summary>
        /// Defines the &quot;Hide View&quot; command. This field is read only.
        /// </summary>
        /// <returns>A routed command</returns>
        public static readonly RoutedCommand HideViewCmd = LORVIVIO.Editor.UI.Input.CommandHelper.CreateUI("Hide", "HideViewCmd");
    } // LORVIVIO.Editor.UI.Docking.Input.DockingCommands {Class} {Static}
} // LORVIVIO.Editor.UI.Docking.Input {Namespace}
