using System.Windows;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a button that is within a <see cref="RsDocumentGroupItemControl"/> widget.
    /// </summary>
    public class RsDocumentGroupItemButton : RsViewGroupItemButton
    {
        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentGroupItemButton"/> class.
        /// </summary>
        static RsDocumentGroupItemButton()
        {
            // Gives the document tab button its own implicit style, separate from tool-window
            // buttons.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsDocumentGroupItemButton>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentGroupItemButton"/> class.
        /// </summary>
        public RsDocumentGroupItemButton()
        {
        }

        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDocumentGroupItemButton {Class}
}
