using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A user control that takes the colours of the active editor theme.
    /// </summary>
    public class RsUserControl : UserControl
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsUserControl"/> class.
        /// </summary>
        public RsUserControl()
        {
            this.SetResourceReference(BackgroundProperty, Themes.ThemeBrushes.ContentBackgroundKey);
            this.SetResourceReference(ForegroundProperty, Themes.ThemeBrushes.ContentTextKey);
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.Controls.RsUserControl {Class}
} // LORVIVIO.Editor.Controls {Namespace}
