using System;
using System.Windows;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a system command menu that can have an icon and other state information.
    /// </summary>
    public class TopLevelMenu : CommandMenu
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="TopLevelMenu"/> class.
        /// </summary>
        /// <param name="priority">
        /// The priority value that is used to order menus and menu items.
        /// </param>
        /// <param name="text">
        /// The text that is displayed with the command.
        /// </param>
        /// <param name="id">
        /// The string identifier that is used to associate this menu item with the parent menu
        /// item.
        /// </param>
        public TopLevelMenu(ushort priority, string text, Guid id)
            : base(priority, false, text, id, SolvitraCommandManager.MainMenuId)
        {
        }
        #endregion
    }
}
