namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Default edge type of a graph (GraphML edgedefault).
    /// </summary>
    public enum EdgeDefaultType
    {
        /// <summary>
        /// Edges are directed, source to target.
        /// </summary>
        Directed,

        /// <summary>
        /// Edges are undirected.
        /// </summary>
        Undirected,
    }

} // LORVIVIO.GraphML namespace
