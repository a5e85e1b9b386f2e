namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Elements an attribute (key) applies to (GraphML key "for").
    /// </summary>
    public enum AttributeTarget
    {
        /// <summary>
        /// All elements (GraphML's default).
        /// </summary>
        All,

        /// <summary>
        /// Graphs.
        /// </summary>
        Graph,

        /// <summary>
        /// Nodes.
        /// </summary>
        Node,

        /// <summary>
        /// Edges.
        /// </summary>
        Edge,
    }

} // LORVIVIO.GraphML namespace
