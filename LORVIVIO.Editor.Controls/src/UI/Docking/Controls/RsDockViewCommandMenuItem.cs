using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Docking.Input;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a <see cref="RsMenuItemData"/> object that can be used to execute the
    /// <see cref="DockingCommands.DockViewCmd"/> command.
    /// </summary>
    public class RsDockViewCommandMenuItem : RsMenuCommandItemData
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsDockViewCommandMenuItem"/> class.
        /// </summary>
        public RsDockViewCommandMenuItem()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the command that this menu item invokes when clicked.
        /// </summary>
        public override ICommand Command
        {
            // Shared static command instance; this item only supplies the label and does not
            // handle the command itself.
            get { return DockingCommands.DockViewCmd; }
        }

        /// <summary>
        /// Gets the icon that is displayed on the menu item.
        /// </summary>
        public override IconSource Icon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the label used to describe the menu item.
        /// </summary>
        public override string Label
        {
            // This fixed label is the only text shown, because the icon is always null.
            get { return "Dock"; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When implemented in a derived class, creates a new instance of the
        /// <see cref="RsDockViewCommandMenuItem"/> class.
        /// </summary>
        /// <returns>
        /// The new instance.
        /// </returns>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Freezable cloning calls this to create the blank instance, so each subclass must
            // return its own type or clones change type.
            return new RsDockViewCommandMenuItem();
        }
        #endregion
    }
}
