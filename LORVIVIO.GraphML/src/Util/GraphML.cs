using System;
using System.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.GraphML.Util
{
    /// <summary>
    /// GraphML identifier helpers. A qualified id names the nesting, e.g. node "n0::n1" is node
    /// "n1" of the graph "n0:" nested in node "n0".
    /// </summary>
    public static class GraphML
    {
        #region Constants
        /// <summary>
        /// Separator of qualified id tokens.
        /// </summary>
        private const char ID_SEPARATOR = ':';
        #endregion // Constants

        #region Static Methods
        /// <summary>
        /// Split a qualified id into its tokens (at least one, empty for no id).
        /// </summary>
        public static String[] SplitId(String id)
        {
            String[] tokens = TrimId(id).Split(new char[] { ID_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
            return (tokens.Length > 0 ? tokens : new String[] { String.Empty });
        }

        /// <summary>
        /// Qualified id without surrounding whitespace and trailing separators (a nested graph
        /// "n0:" gives "n0"); empty for no id.
        /// </summary>
        public static String TrimId(String id)
        {
            return (null == id ? String.Empty : id.Trim().TrimEnd(ID_SEPARATOR));
        }

        /// <summary>
        /// Return whether two qualified ids name the same element.
        /// </summary>
        public static bool AreIDsEqual(String id1, String id2)
        {
            return (String.Equals(TrimId(id1), TrimId(id2), StringComparison.Ordinal));
        }

        /// <summary>
        /// Check a parsed graph: a nested graph's id names its owner node; each edge of a
        /// top-level graph has a source and target node. Problems are logged.
        /// </summary>
        public static void ValidateNestedGraph(Graph graph)
        {
            if (graph.IsNested)
            {
                if (!AreIDsEqual(graph.QualifiedID, graph.Owner.QualifiedID))
                    Graph.Log.Warning("Nested graph '{0}' does not match its node '{1}'.",
                        graph.QualifiedID, graph.Owner.QualifiedID);
                return;
            }

            foreach (Edge edge in graph.AllEdges().Distinct())
            {
                if (null == edge.Source)
                    Graph.Log.Warning("Edge '{0}' source node '{1}' not found in graph '{2}'.", edge.ID, edge.SourceID, graph.ID);
                if (null == edge.Target)
                    Graph.Log.Warning("Edge '{0}' target node '{1}' not found in graph '{2}'.", edge.ID, edge.TargetID, graph.ID);
            }
        }
        #endregion // Static Methods
    }

} // LORVIVIO.GraphML.Util namespace
