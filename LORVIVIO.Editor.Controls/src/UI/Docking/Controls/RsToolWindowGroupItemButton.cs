using System.Windows;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a button that is within a <see cref="RsToolWindowGroupItemControl"/> widget.
    /// </summary>
    public class RsToolWindowGroupItemButton : RsViewGroupItemButton
    {
        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsToolWindowGroupItemButton"/> class.
        /// </summary>
        static RsToolWindowGroupItemButton()
        {
            // Gives the tool-window tab button its own implicit style, separate from document
            // buttons.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsToolWindowGroupItemButton>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsToolWindowGroupItemButton"/> class.
        /// </summary>
        public RsToolWindowGroupItemButton()
        {
        }

        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.RsToolWindowGroupItemButton {Class}
}
