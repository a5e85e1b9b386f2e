using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Menus
{
    /// <summary>
    /// Represents a menu item that provides the functionality for the
    /// <see cref="LORVIVIO.Editor.UI.Docking.Input.DockingCommands.HideTabCmd"/> command.
    /// </summary>
    public class RsHideTabCommandMenuItem : RsMenuCommandItemData
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RsHideTabCommandMenuItem"/> class.
        /// </summary>
        public RsHideTabCommandMenuItem()
        {
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the command that should be invoked when this menu item is clicked on.
        /// </summary>
        public override ICommand Command
        {
            // No command parameter is supplied, so HideTabBinding falls back to the command's
            // sender as the target view.
            get { return Input.DockingCommands.HideTabCmd; }
        }
        #endregion Properties
    }
}
