using System;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Object carrying GraphML data values.
    /// </summary>
    public interface IHasData
    {
        /// <summary>
        /// Data instances.
        /// </summary>
        Data[] Data { get; }
    }

} // LORVIVIO.GraphML namespace
