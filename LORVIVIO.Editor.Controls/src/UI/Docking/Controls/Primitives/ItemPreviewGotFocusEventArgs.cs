using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents the method that is used to handle the routed event raised by a newly focused
    /// view item control.
    /// </summary>
    internal class ItemPreviewGotFocusEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPreviewGotFocusEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The item that has received focus.
        /// </param>
        public ItemPreviewGotFocusEventArgs(RsViewGroupItemControl source)
            : base(DockingEvents.ItemPreviewGotFocusEvent, source)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.ItemPreviewGotFocusEventArgs {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
