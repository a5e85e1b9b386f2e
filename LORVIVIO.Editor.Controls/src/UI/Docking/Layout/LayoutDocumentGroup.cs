namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Tab group for documents. It also accepts tool windows and bookmarks, so these can sit among
    /// documents.
    /// </summary>
    public class LayoutDocumentGroup : LayoutItemParent, ILayoutGroupChild
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutDocumentGroup"/> class.
        /// </summary>
        public LayoutDocumentGroup()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutDocumentGroup"/> class.
        /// </summary>
        /// <param name="child">
        /// The layout item that will be the initial child within this object.
        /// </param>
        private LayoutDocumentGroup(LayoutItem child)
        {
            // The new group takes the child's length, so it keeps the share of its splitter panel
            // the child had.
            Length = child.Length;
            // Add runs the child check, and the child's Parent becomes this group.
            Add(child);
        }
        #endregion

        /// <inheritdoc/>
        public override bool CanPromoteSingleItem
        {
            get { return false; }
        }

        /// <summary>
        /// Creates a <see cref="LayoutDocumentGroup"/> as the parent of the document
        /// passed in.
        /// </summary>
        /// <param name="document">
        /// The document that should have <see cref="LayoutDocumentGroup"/> as is parent
        /// group.
        /// </param>
        /// <returns>
        /// A newly instantiated instance of the <see cref="LayoutDocumentGroup"/>
        /// </returns>
        internal static LayoutDocumentGroup CreateAsParent(LayoutDocument document)
        {
            return new LayoutDocumentGroup(document);
        }

        /// <inheritdoc/>
        internal override bool IsChildAllowed(LayoutItem item)
        {
            // Anything else, including nested groups, is rejected by the child collection.
            return item is LayoutToolWindow || item is LayoutBookmark || item is LayoutDocument;
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutDocumentGroup {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
