using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the routed event raised when the hide tab state of a layout changes.
    /// </summary>
    internal class LayoutHideTabChangedEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutHideTabChangedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The element that raised the event.
        /// </param>
        public LayoutHideTabChangedEventArgs(UIElement source)
            : base(DockingEvents.LayoutHideTabChangedEvent, source)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.LayoutHideTabChangedEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
