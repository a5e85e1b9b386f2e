using System;
using System.Collections.Generic;
using System.Linq;

using LORVIVIO.GraphML;

namespace LORVIVIO.GraphML.Algorithm
{
    /// <summary>
    /// Element Search Algorithms
    /// </summary>
    public static class Search
    {
        /// <summary>
        /// Search for graph nodes matching a predicate.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="predecate"></param>
        /// <returns></returns>
        public static IEnumerable<IElement> Find(this Graph graph, Func<Node, bool> predecate)
        {
            // Only this graph's direct nodes are searched; nodes inside nested graphs are not,
            // since Nodes() excludes them.
            return (graph.Nodes().Where(predecate));
        }

        /// <summary>
        /// Search for graph edges matching a predicate.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="predecate"></param>
        /// <returns></returns>
        public static IEnumerable<IElement> Find(this Graph graph, Func<Edge, bool> predecate)
        {
            // Only edges stored directly on this graph are searched; use AllEdges() to reach
            // nested graph edges.
            return (graph.Edges().Where(predecate));
        }
    }

} // LORVIVIO.GraphML.Algorithm namespace
