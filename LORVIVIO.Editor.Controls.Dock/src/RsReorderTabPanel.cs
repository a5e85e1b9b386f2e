using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.Dock
{
    /// <summary>
    /// The base panel of a tab strip whose tabs are reordered by their pane, through the
    /// <see cref="DockingCommands.MoveItemLeft"/> and <see cref="DockingCommands.MoveItemRight"/>
    /// commands; derived panels lay the tabs out.
    /// </summary>
    public abstract class RsReorderTabPanel : Panel
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsReorderTabPanel"/> class.
        /// </summary>
        protected RsReorderTabPanel()
        {
            // The tabs are the items of the owning tab control.
            this.IsItemsHost = true;
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Dock.RsReorderTabPanel {Class}
} // LORVIVIO.Editor.Controls.Dock {Namespace}
