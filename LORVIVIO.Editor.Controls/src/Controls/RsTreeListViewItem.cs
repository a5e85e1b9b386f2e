using System.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// The row container of a <see cref="RsTreeListView"/>; it lays its cells out by the
    /// view's columns.
    /// </summary>
    public class RsTreeListViewItem : RsVirtualisedTreeViewItem
    {
        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsTreeListViewItem"/> class.
        /// </summary>
        static RsTreeListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsTreeListViewItem),
                new FrameworkPropertyMetadata(typeof(RsTreeListViewItem)));
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.Controls.RsTreeListViewItem {Class}
} // LORVIVIO.Editor.Controls {Namespace}
