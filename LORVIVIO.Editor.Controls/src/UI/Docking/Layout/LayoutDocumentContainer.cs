using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Container whose children may only be document groups. Orientation starts as vertical, and
    /// CanPromoteSingleItem is false.
    /// </summary>
    public class LayoutDocumentContainer : LayoutItemParent, ILayoutGroupChild
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutDocumentContainer"/> class.
        /// </summary>
        public LayoutDocumentContainer()
        {
            Orientation = Orientation.Vertical;
        }
        #endregion

        /// <inheritdoc/>
        public override bool CanPromoteSingleItem
        {
            get { return false; }
        }

        public Orientation Orientation { get; set; }

        /// <inheritdoc/>
        internal override bool IsChildAllowed(LayoutItem item)
        {
            // Any other item type makes the child collection throw on insert or replace.
            return item is LayoutDocumentGroup;
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutDocumentContainer {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
