using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Menus
{
    /// <summary>
    /// Represents a menu item that provides the functionality for the
    /// <see cref="LORVIVIO.Editor.UI.Docking.Input.DockingCommands.FloatViewCmd"/> command.
    /// </summary>
    public class RsFloatViewCommandMenuItem : RsMenuCommandItemData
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
        /// Initializes a new instance of the <see cref="RsFloatViewCommandMenuItem"/> class.
        /// </summary>
        /// <param name="item">
        /// The <see cref="RsToolWindowGroupItemControl"/> instance that
        /// this menu item is to represent.
        /// </param>
        public RsFloatViewCommandMenuItem(RsToolWindowGroupItemControl item)
        {
            // The item is kept as the command parameter so FloatViewBinding knows which view to
            // float.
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
            get { return Input.DockingCommands.FloatViewCmd; }
        }

        /// <summary>
        /// Gets the value to pass to the <see cref="Input.DockingCommands.FloatViewCmd"/> command.
        /// </summary>
        public override object CommandParameter
        {
            // FloatViewBinding reads this parameter as an RsViewGroupItemControl and also refuses
            // tool windows that cannot float.
            get { return _item; }
        }
        #endregion Properties
    }
}
