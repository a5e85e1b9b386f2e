using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Split group that holds other groups. Orientation starts as vertical, and
    /// CanPromoteSingleItem is true.
    /// </summary>
    public class LayoutGroup : LayoutItemParent, ILayoutGroupChild
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutGroup"/> class.
        /// </summary>
        public LayoutGroup()
        {
            Orientation = Orientation.Vertical;
        }
        #endregion

        /// <inheritdoc/>
        public override bool CanPromoteSingleItem
        {
            get { return true; }
        }

        public Orientation Orientation { get; set; }

        /// <inheritdoc/>
        internal override bool IsChildAllowed(LayoutItem item)
        {
            // Only types marked ILayoutGroupChild are allowed, so bare documents, tool windows and
            // bookmarks must first be wrapped in a group.
            return item is ILayoutGroupChild;
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutGroup {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
