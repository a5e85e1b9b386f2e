using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.Commands;

namespace LORVIVIO.TechArt.UI.Utilities
{
    /// <summary>
    /// Utility class for adding menu items to the menu system for tools
    /// </summary>
    public static class MenuUtilities
    {
        /// <summary>
        /// These counters are shared by the whole process and only go up, so items are ordered by
        /// when they were registered. After 65535 they wrap round.
        /// </summary>
        private static ushort _index;
        private static ushort _headerIndex = 1;

        public static CommandBarItem AddCommandInstance(SolvitraRoutedCommand command, Guid contextMenuId, bool startGroup = false)
        {
            return AddCommandInstance(command, command.Name, contextMenuId, startGroup);
        }

        public static CommandBarItem AddCommandInstance(SolvitraRoutedCommand command, string name, Guid contextMenuId, bool startGroup = false)
        {
            // A new Guid is made on every call, so registering the same command twice gives two
            // separate items.
            return SolvitraCommandManager.AddCommandInstance(command, _index++, startGroup, name, Guid.NewGuid(), contextMenuId);
        }

        public static void AddMenuHeader(string name, Guid guid, Guid mainMenuId)
        {
            SolvitraCommandManager.AddMenu(_headerIndex++, false, name, guid, mainMenuId);
        }

        /// <summary>
        /// Creates a new <see cref="RsMenuItem"/> with a header, icon, tool tip, parent and action
        /// </summary>
        /// <typeparam name="T">The type of the argument</typeparam>
        /// <param name="action">The action to execute when the menu item is clicked</param>
        /// <param name="arg">The argument passed to the action on the call of click</param>
        /// <param name="header">The header/title</param>
        /// <param name="icon">The icon</param>
        /// <param name="toolTip">The tool tip message</param>
        /// <param name="parentMenuItem">The parent menu item</param>
        /// <returns>A reference to the newly created <see cref="RsMenuItem"/> </returns>
        public static RsMenuItem CreateMenuItemFromAction<T>(Action<T> action, T arg, string header, BitmapSource icon = null, string toolTip = null, ItemsControl parentMenuItem = null)
        {
            RsMenuItem menuItem = CreateMenuItem(header, icon, toolTip, parentMenuItem);
            // The lambda captures arg when the item is created, not when it is clicked.
            menuItem.Click += (s, e) => action.Invoke(arg);
            return menuItem;
        }

        /// <summary>
        /// Creates a new <see cref="RsMenuItem"/> with a header, icon, tool tip, parent and action
        /// </summary>
        /// <param name="action">The action to execute when the menu item is clicked</param>
        /// <param name="header">The header/title</param>
        /// <param name="icon">The icon</param>
        /// <param name="toolTip">The tool tip message</param>
        /// <param name="parentMenuItem">The parent menu item</param>
        /// <returns>A reference to the newly created <see cref="RsMenuItem"/> </returns>
        public static RsMenuItem CreateMenuItemFromAction(Action action, string header, BitmapSource icon = null, string toolTip = null, ItemsControl parentMenuItem = null)
        {
            RsMenuItem menuItem = CreateMenuItem(header, icon, toolTip, parentMenuItem);
            menuItem.Click += (s, e) => action.Invoke();
            return menuItem;
        }

        /// <summary>
        /// Creates a new menu item from the specified command
        /// </summary>
        /// <param name="command">The command to create a menu item from</param>
        /// <param name="parentMenuItem">The parent menu item to add this menu item to</param>
        /// <param name="header">An optional parameter used to override the command name as the header</param>
        /// <param name="icon">an optional parameter used to override the command icon</param>
        /// <returns>A reference to the newly created <see cref="RsMenuItem"/> </returns>
        public static RsMenuItem CreateMenuItemFromCommand(SolvitraRoutedCommand command, ItemsControl parentMenuItem = null, string header = null, BitmapSource icon = null)
        {
            return CreateMenuItem(header ?? command.Name, icon ?? command.Icon, command.Description, parentMenuItem, command);
        }

        /// <summary>
        /// Creates a new menu item from the specified command
        /// </summary>
        /// <param name="command">The command to create a menu item from</param>
        /// <param name="parentMenuItem">The parent menu item to add this menu item to</param>
        /// <param name="icon">An optional parameter used to override the command icon</param>
        /// <returns>A reference to the newly created <see cref="RsMenuItem"/> </returns>
        public static RsMenuItem CreateMenuItemFromCommand(RelayCommand command, ItemsControl parentMenuItem = null, string header = null, string toolTip = null, BitmapSource icon = null)
        {
            // The header and tooltip are not taken from the command, so a null header gives an
            // empty item.
            return CreateMenuItem(header, icon, toolTip, parentMenuItem, command);
        }

        /// <summary>
        /// Creates a new menu item with a header, icon, tool tip, parent and command
        /// </summary>
        public static RsMenuItem CreateSubMenuItem(string header, RsMenuItem parentMenuItem)
        {
            // Create a binding to the placement target (this is the available menu items source)
            Binding placementBinding = new Binding("PlacementTarget")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RsContextMenu), 1)
            };

            RsMenuItem menuItem = new RsMenuItem { Header = header };
            // CommandTarget is bound to the element the context menu was opened on, so routed
            // commands go to that element and not to the focused one.
            menuItem.SetBinding(MenuItem.CommandTargetProperty, placementBinding);
            parentMenuItem.Items.Add(menuItem);

            return menuItem;
        }

        /// <summary>
        /// Creates a new menu item with a header, icon, tool tip, parent and command
        /// </summary>
        public static RsMenuItem CreateSubMenuItem(string header, RsContextMenu parentMenuItem)
        {
            RsMenuItem menuItem = new RsMenuItem { Header = header };
            parentMenuItem.Items.Add(menuItem);

            return menuItem;
        }

        /// <summary>
        /// Creates a new menu item with a header, icon, tool tip, parent and command
        /// </summary>
        /// <param name="header">The header/description text</param>
        /// <param name="icon">The icon displayed to the left of the header</param>
        /// <param name="toolTip">The tool tip to show when hovering over this menu item</param>
        /// <param name="parentMenuItem">The parent classes onto which to add this menu item into</param>
        /// <param name="command">The command to execute when this menu item is clicked</param>
        /// <returns>A new <see cref="MenuItem"/> that has the specified parameters</returns>
        private static RsMenuItem CreateMenuItem(string header, BitmapSource icon, string toolTip = null, ItemsControl parentMenuItem = null, ICommand command = null)
        {
            // Create a binding to the placement target (this is the available menu items source)
            Binding placementBinding = new Binding("PlacementTarget")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RsContextMenu), 1)
            };

            // Create the menu item, setting the various required elements
            RsMenuItem menuItem = new RsMenuItem { Header = header, Icon = (icon != null) ? new Image { Source = icon } : null, ToolTip = toolTip };
            if (command != null)
            {
                // Only set when a command is given, so items from an action keep the default
                // command, and their Click handlers still work.
                menuItem.Command = command;
            }

            // Need to precede it with the placementBinding command to work.
            menuItem.SetBinding(MenuItem.CommandTargetProperty, placementBinding);

            // Add the new menu item to the provided parent items controls
            parentMenuItem?.Items.Add(menuItem);

            return menuItem;
        }
    }
}
