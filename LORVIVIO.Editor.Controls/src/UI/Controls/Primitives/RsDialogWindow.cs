using System.Windows;
using System.Windows.Shell;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Provides a very simple RsWindow that is used for RsDialogs. This removes the per window
    /// menu and toolbar area.
    /// </summary>
    internal class RsDialogWindow : RsChromelessWindow
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsDialogWindow"/> class.
        /// </summary>
        public RsDialogWindow()
            : base()
        {
            // Dialogs turn off command integration, which drops the per-window menu and toolbar
            // area.
            UIEnvironment.SetIsCommandIntegrated(this, false);
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsDialogWindow {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
