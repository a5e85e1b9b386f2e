using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the routed event raised when the left mouse button is pressed on a
    /// view item control.
    /// </summary>
    internal class ItemMouseLeftDownEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemMouseLeftDownEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The item whose mouse has been pushed down.
        /// </param>
        public ItemMouseLeftDownEventArgs(RsViewGroupItemControl source)
            : base(DockingEvents.ItemMouseLeftDownEvent, source)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.ItemMouseLeftDownEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
