using System.Windows;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking
{
    /// <summary>
    /// Event args used for the <see cref="DockingEvents.ViewContentFocusedEvent"/>.
    /// </summary>
    internal class ViewContentFocusedEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// The view whose content received focus travels with the routed event. Source is the
        /// element that raised it.
        /// </summary>
        public ViewContentFocusedEventArgs(UIElement source, RsDockingView view)
            : base(DockingEvents.ViewContentFocusedEvent, source)
        {
            this.View = view;
        }

        /// <summary>
        /// Gets the view whose content got focused.
        /// </summary>
        public RsDockingView View { get; }
    } // LORVIVIO.Editor.UI.Docking.ViewContentFocusedEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking {Namespace}
