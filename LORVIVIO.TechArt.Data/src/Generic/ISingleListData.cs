using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a single list value entry.
    /// </summary>
    public interface ISingleListData : IListData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyList<float> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.ISingleListData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
