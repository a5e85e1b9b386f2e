using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Docking.Input;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a <see cref="RsMenuItemData"/> object that can be used to execute the
    /// <see cref="DockingCommands.HideTabCmd"/> command.
    /// </summary>
    public class RsHideTabCommandMenuItem : RsMenuCommandItemData
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsHideTabCommandMenuItem"/> class.
        /// </summary>
        public RsHideTabCommandMenuItem()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the command that this menu item invokes when clicked.
        /// </summary>
        public override ICommand Command
        {
            // Shared static command instance; this item only supplies presentation.
            get { return DockingCommands.HideTabCmd; }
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
            get { return "Hide Tab"; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When implemented in a derived class, creates a new instance of the
        /// <see cref="RsHideTabCommandMenuItem"/> class.
        /// </summary>
        /// <returns>
        /// The new instance.
        /// </returns>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Freezable cloning calls this, so it must return this exact type to keep clones typed
            // correctly.
            return new RsHideTabCommandMenuItem();
        }
        #endregion
    }
}
