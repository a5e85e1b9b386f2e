using System;
using System.Collections.Generic;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Object holding nodes.
    /// </summary>
    public interface INodeOwner
    {
        /// <summary>
        /// Nodes held directly.
        /// </summary>
        IEnumerable<Node> Nodes();

        /// <summary>
        /// Nodes held directly and within nested graphs.
        /// </summary>
        IEnumerable<Node> AllNodes();

        /// <summary>
        /// Returns whether a node is held directly, by ID.
        /// </summary>
        bool HasNode(String id);

        /// <summary>
        /// Get a node held directly, by ID.
        /// </summary>
        Node GetNode(String id);
    }

} // LORVIVIO.GraphML namespace
