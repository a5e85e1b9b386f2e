using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Commands;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// A static class that can create common menus using the <see cref="SolvitraCommandManager"/>
    /// </summary>
    public static class MenuCreator
    {
        /// <summary>
        /// Creates a set of menu items based on the command registered against the specified id and
        /// attempts to match the commands against the specified
        /// </summary>
        /// <param name="ids">
        /// The list of identifiers to attempt to find a matching set of command. The first one in
        /// the list is what the menu items is built around and this must have more then command
        /// parent registered against it. All the following ids are checked to see if they contain
        /// the same commands for each top level command.
        /// </param>
        /// <returns>
        /// A enumerable object containing a set of menu objects whose commands match the commands
        /// against all specified ids.
        /// </returns>
        public static IEnumerable<DependencyObject> CreateItems(List<Guid> ids)
        {
            // At least two ids are required: the first supplies the menu layout, and every later
            // id is only used to filter it.
            if (ids.Count() <= 1)
            {
                throw new ArgumentException("Need more than 1 command parent id.");
            }

            List<DependencyObject> objs = new List<DependencyObject>();
            // The list is filled here rather than returned directly, so callers receive a new list
            // they can change without touching anything the command manager holds.
            objs.AddRange(CreateItems(ids[0], ids.Skip(1)));
            return objs;
        }

        /// <summary>
        /// Determines whether the specified menu and any sub menus contain the specified command.
        /// </summary>
        /// <param name="menu">The menu to search for the specified command.</param>
        /// <param name="command">The command to search for.</param>
        /// <returns>True if the command is found within the menu.</returns>
        private static bool ContainsCommand(CommandMenu menu, ICommand command)
        {
            bool hasCommand = false;
            // Depth-first search through nested menus. It stops at the first match.
            foreach (CommandBarItem item in SolvitraCommandManager.GetCommands(menu.Id))
            {
                CommandInstance instance = item as CommandInstance;
                if (instance != null)
                {
                    // ICommand is an interface, so != here compares references. Two equal but
                    // distinct command objects do not match.
                    if (instance.Command != command)
                    {
                        continue;
                    }

                    hasCommand = true;
                    break;
                }

                CommandMenu tempMenu = item as CommandMenu;
                if (tempMenu != null && ContainsCommand(tempMenu, command))
                {
                    hasCommand = true;
                    break;
                }
            }

            return hasCommand;
        }

        /// <summary>
        /// Creates a set of menu items based on the command registered against the specified id
        /// and matches the commands against the commands registered against all the ids in the
        /// specified list
        /// </summary>
        /// <param name="id">
        /// The command id that is to be passed through to the command manager to generate the menu
        /// items from.
        /// </param>
        /// <param name="ids">
        /// The list of identifiers to attempt to find a matching set of command. All the ids are
        /// checked to see if they contain the same commands for each top level command.
        /// </param>
        /// <returns>
        /// A enumerable object containing a set of menu objects whose commands match the commands
        /// against all specified ids.
        /// </returns>
        private static List<DependencyObject> CreateItems(Guid id, IEnumerable<Guid> ids)
        {
            List<DependencyObject> items = new List<DependencyObject>();
            IEnumerable<CommandBarItem> commands = SolvitraCommandManager.GetCommands(id);
            // OrderBy is a stable sort, so items with equal priority keep the order GetCommands
            // returned them in. Separator placement below depends on this order.
            commands = commands.OrderBy(c => c.Priority);
            foreach (CommandBarItem item in commands)
            {
                CommandInstance instance = item as CommandInstance;
                if (instance != null)
                {
                    // A command is kept only if every other id has the same ICommand instance
                    // somewhere, including inside nested menus. The comparison is by reference.
                    if (!IsCommon(ids, instance.Command))
                    {
                        continue;
                    }

                    // No separator is added before the first kept item, so the menu never opens
                    // with one. A group start whose item is filtered out adds no separator.
                    if (item.StartsGroup && items.Count != 0)
                    {
                        items.Add(new Separator());
                    }

                    items.Add(new RsMenuItem(instance));
                    continue;
                }

                CommandMenu menu = item as CommandMenu;
                if (menu == null)
                {
                    // Items that are neither a command instance nor a menu are dropped.
                    continue;
                }

                // A submenu is added only if at least one command somewhere below it passes the
                // filter. Without this check, empty submenu headers would appear.
                if (!HasAnyCommonChild(menu, ids))
                {
                    continue;
                }

                if (item.StartsGroup && items.Count != 0)
                {
                    items.Add(new Separator());
                }

                RsMenuItem menuItem = new RsMenuItem(menu);
                items.Add(menuItem);
                foreach (DependencyObject obj in CreateItems(menu.Id, ids))
                {
                    menuItem.Items.Add(obj);
                }
            }

            return items;
        }

        /// <summary>
        /// Determines whether the specified menu has at least one child that appears in the
        /// set of menus specified.
        /// </summary>
        /// <param name="menu">The menu containing the items to check against.</param>
        /// <param name="ids">The ids of the other menus to check against.</param>
        /// <returns>True if the menu contains a child that appears in the other menus.</returns>
        private static bool HasAnyCommonChild(CommandMenu menu, IEnumerable<Guid> ids)
        {
            // Returns on the first common command found at any depth. Later siblings are not
            // examined.
            foreach (CommandBarItem item in SolvitraCommandManager.GetCommands(menu.Id))
            {
                CommandInstance instance = item as CommandInstance;
                if (instance != null)
                {
                    if (!IsCommon(ids, instance.Command))
                    {
                        continue;
                    }

                    return true;
                }

                CommandMenu childMenu = item as CommandMenu;
                if (childMenu != null && HasAnyCommonChild(childMenu, ids))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified command appears in every menu that is represented by
        /// the specified set of ids.
        /// </summary>
        /// <param name="ids">
        /// The ids of the menus that you want to check against.
        /// </param>
        /// <param name="command">The command that you wish to find common occurrences of.</param>
        /// <returns>True if the command occurs in all the specified id menus.</returns>
        private static bool IsCommon(IEnumerable<Guid> ids, ICommand command)
        {
            // An empty ids sequence makes this return true, so every command counts as common.
            foreach (Guid id in ids)
            {
                bool hasCommand = false;
                foreach (CommandBarItem item in SolvitraCommandManager.GetCommands(id))
                {
                    CommandInstance instance = item as CommandInstance;
                    if (instance != null)
                    {
                        if (instance.Command != command)
                        {
                            continue;
                        }

                        hasCommand = true;
                        break;
                    }

                    CommandMenu menu = item as CommandMenu;
                    if (menu != null && ContainsCommand(menu, command))
                    {
                        hasCommand = true;
                        break;
                    }
                }

                // A single id that lacks the command is enough to reject it, and the remaining ids
                // are not checked.
                if (!hasCommand)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
