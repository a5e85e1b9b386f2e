using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the <see cref="RsViewGroupItemControl.HiddenEvent"/> routed
    /// event.
    /// </summary>
    public class ViewGroupItemHiddenEventArgs
        : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewGroupItemHiddenEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The source where the hide property changed.
        /// </param>
        public ViewGroupItemHiddenEventArgs(RsViewGroupItemControl source)
            : base(RsViewGroupItemControl.HiddenEvent, source)
        {
        }
        #endregion Constructors
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
