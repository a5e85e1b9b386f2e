using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the routed event raised when the selection within a layout changes.
    /// </summary>
    internal class LayoutSelectionChangedEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutSelectionChangedEventArgs"/>
        /// class.
        /// </summary>
        /// <param name="source">
        /// The element that raised the event.
        /// </param>
        public LayoutSelectionChangedEventArgs(UIElement source)
            : base(DockingEvents.LayoutSelectionChangedEvent, source)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.LayoutSelectionChangedEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
