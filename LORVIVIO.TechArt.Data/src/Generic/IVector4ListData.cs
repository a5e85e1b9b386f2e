using System.Collections.Generic;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a vector4 list value entry.
    /// </summary>
    public interface IVector4ListData : IListData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyList<Vector4> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IVector4ListData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
