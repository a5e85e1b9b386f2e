using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the routed event raised when the context menu of a view item control
    /// is opening.
    /// </summary>
    internal class ItemContextMenuOpeningEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemContextMenuOpeningEventArgs"/>
        /// class.
        /// </summary>
        /// <param name="source">
        /// The item containing the context menu that is opening.
        /// </param>
        public ItemContextMenuOpeningEventArgs(RsViewGroupItemControl source)
            : base(DockingEvents.ItemContextMenuOpeningEvent, source)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.ItemContextMenuOpeningEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
