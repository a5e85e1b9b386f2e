using System;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Object held in a graph collection.
    /// </summary>
    public interface IGraphCollectionContainer
    {
        /// <summary>
        /// Parent graph collection.
        /// </summary>
        GraphCollection Container { get; }
    }

} // LORVIVIO.GraphML namespace
