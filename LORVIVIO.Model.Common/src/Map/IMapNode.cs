namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// A node of a map hierarchy: an area or a section.
    /// </summary>
    public interface IMapNode : IAsset
    {
        /// <summary>
        /// The area holding this node, or null at the top of the hierarchy.
        /// </summary>
        IMapArea ParentArea { get; }

        /// <summary>
        /// The hierarchy this node belongs to.
        /// </summary>
        IMapHierarchy MapHierarchy { get; }
    } // IMapNode

    /// <summary>
    /// A map area: a node holding further areas and sections.
    /// </summary>
    public interface IMapArea : IMapNode
    {
        /// <summary>
        /// The areas and sections in this area.
        /// </summary>
        LORVIVIO.Base.Collections.ObservableCollection<IMapNode> ChildNodes { get; }
    } // IMapArea
} // LORVIVIO.Model.Common.Map namespace
