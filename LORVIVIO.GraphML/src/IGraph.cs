using System;
using System.Collections.Generic;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// GraphML graph: nodes and the edges between them.
    /// </summary>
    public interface IGraph
    {
        /// <summary>
        /// Default type of the graph's edges.
        /// </summary>
        EdgeDefaultType EdgeType { get; }

        /// <summary>
        /// Whether the graph is nested in a node.
        /// </summary>
        bool IsNested { get; }

        /// <summary>
        /// Edges held directly.
        /// </summary>
        IEnumerable<Edge> Edges();

        /// <summary>
        /// Edges held directly and within nested graphs.
        /// </summary>
        IEnumerable<Edge> AllEdges();
    }

} // LORVIVIO.GraphML namespace
