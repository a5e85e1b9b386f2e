using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Menus
{
    /// <summary>
    /// Represents a menu item that provides the functionality for the
    /// <see cref="LORVIVIO.Editor.UI.Docking.Input.DockingCommands.HideViewCmd"/> command.
    /// </summary>
    public class RsHideViewCommandMenuItem : RsMenuCommandItemData
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsHideViewCommandMenuItem"/> class.
        /// </summary>
        public RsHideViewCommandMenuItem()
        {
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the command that should be invoked when this menu item is clicked on.
        /// </summary>
        public override ICommand Command
        {
            // No command parameter is supplied, so the target has to come from where the command
            // is routed from.
            get { return Input.DockingCommands.HideViewCmd; }
        }
        #endregion Properties
    }
}
