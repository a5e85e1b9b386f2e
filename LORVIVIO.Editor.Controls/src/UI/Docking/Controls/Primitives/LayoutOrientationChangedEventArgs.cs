using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the routed event raised when the orientation of a layout changes.
    /// </summary>
    internal class LayoutOrientationChangedEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutOrientationChangedEventArgs"/>
        /// class.
        /// </summary>
        /// <param name="source">
        /// The element that raised the event.
        /// </param>
        public LayoutOrientationChangedEventArgs(UIElement source)
            : base(DockingEvents.LayoutOrientationChangedEvent, source)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.LayoutOrientationChangedEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
