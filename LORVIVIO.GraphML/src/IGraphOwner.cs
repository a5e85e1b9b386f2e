using System;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Object owned by a graph.
    /// </summary>
    public interface IGraphOwner
    {
        /// <summary>
        /// Owner graph.
        /// </summary>
        Graph Owner { get; }
    }

} // LORVIVIO.GraphML namespace
