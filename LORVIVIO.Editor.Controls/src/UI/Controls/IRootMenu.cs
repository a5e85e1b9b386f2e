using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// When implemented, represents the root of a menu hierarchy.
    /// </summary>
    public interface IRootMenu
    {
        #region Properties

        /// <summary>
        /// Gets the element that commands invoked from this menu are targeted at.
        /// </summary>
        UIElement CommandTarget { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Exits the menu.
        /// </summary>
        void Exit();

        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.IRootMenu {Interface}
} // LORVIVIO.Editor.UI.Controls
