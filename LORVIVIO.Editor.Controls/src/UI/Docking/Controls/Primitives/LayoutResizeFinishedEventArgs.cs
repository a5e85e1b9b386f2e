using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the routed event raised when the resizing of a layout has finished.
    /// </summary>
    internal class LayoutResizeFinishedEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutResizeFinishedEventArgs"/>
        /// class.
        /// </summary>
        /// <param name="source">
        /// The element that raised the event.
        /// </param>
        public LayoutResizeFinishedEventArgs(UIElement source)
            : base(DockingEvents.LayoutResizeFinishedEvent, source)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.LayoutResizeFinishedEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
