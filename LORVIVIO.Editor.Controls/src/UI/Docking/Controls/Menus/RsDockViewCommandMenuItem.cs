using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Menus
{
    /// <summary>
    /// Represents a menu item that provides the functionality for the
    /// <see cref="LORVIVIO.Editor.UI.Docking.Input.DockingCommands.DockViewCmd"/> command.
    /// </summary>
    public class RsDockViewCommandMenuItem : RsMenuCommandItemData
    {
        #region Fields

        /// <summary>
        /// A private reference to the <see cref="RsToolWindowGroupItemControl"/>
        /// instance that this menu item is to represent.
        /// </summary>
        private RsToolWindowGroupItemControl _item;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDockViewCommandMenuItem"/> class.
        /// </summary>
        /// <param name="item">
        /// The <see cref="RsToolWindowGroupItemControl"/> instance that
        /// this menu item is to represent.
        /// </param>
        public RsDockViewCommandMenuItem(RsToolWindowGroupItemControl item)
        {
            // The item is kept as the command parameter so DockViewBinding knows which view to
            // dock.
            _item = item;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the command that should be invoked when this menu item is clicked on.
        /// </summary>
        public override ICommand Command
        {
            // A shared routed command is returned, so execution and the enabled state come from
            // the binding registered for it.
            get { return Input.DockingCommands.DockViewCmd; }
        }

        /// <summary>
        /// Gets the value to pass to the <see cref="Input.DockingCommands.DockViewCmd"/> command.
        /// </summary>
        public override object CommandParameter
        {
            // DockViewBinding reads this parameter as an RsViewGroupItemControl; the tool window
            // item passed here must be usable as one.
            get { return _item; }
        }
        #endregion Properties
    }
}
