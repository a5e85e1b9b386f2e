using System;
using System.Windows.Controls;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.Commands;

namespace LORVIVIO.TechArt.UI.Extensions
{
    /// <summary>
    /// Extension methods that build the context menu of a <see cref="TrayIcon"/>.
    /// </summary>
    public static class TrayIconExtensions
    {
        /// <summary>
        /// A menu item with the label whose command runs the action (with the command parameter).
        /// </summary>
        public static RsMenuItem MakeMenuItem(this TrayIcon trayIcon, string label, Action<object> action)
        {
            return new RsMenuItem { Header = label, Command = new RelayCommand(action) };
        }

        /// <summary>
        /// Appends the items to the icon's context menu.
        /// </summary>
        public static void AddMenuItems(this TrayIcon trayIcon, params Control[] items)
        {
            if (trayIcon.ContextMenu == null)
            {
                trayIcon.ContextMenu = new ContextMenu();
            }
            foreach (Control item in items)
            {
                trayIcon.ContextMenu.Items.Add(item);
            }
        }
    }
}
