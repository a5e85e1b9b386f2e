using System.Windows;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents the button that can be used to control document groups.
    /// </summary>
    public class RsDocumentGroupPanelButton : RsButton
    {
        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentGroupPanelButton"/> class.
        /// </summary>
        static RsDocumentGroupPanelButton()
        {
            // Uses a style of its own instead of the general button style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsDocumentGroupPanelButton>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentGroupPanelButton"/> class.
        /// </summary>
        public RsDocumentGroupPanelButton()
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDocumentGroupPanelButton {Class}
}
