using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the routed event raised when the items of a layout change.
    /// </summary>
    internal class LayoutItemsChangedEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutItemsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The element that raised the event.
        /// </param>
        public LayoutItemsChangedEventArgs(UIElement source)
            : base(DockingEvents.LayoutItemsChangedEvent, source)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.LayoutItemsChangedEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
