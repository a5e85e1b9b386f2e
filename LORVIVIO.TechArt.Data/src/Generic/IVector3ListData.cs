using System.Collections.Generic;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a vector3 list value entry.
    /// </summary>
    public interface IVector3ListData : IListData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyList<Vector3> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IVector3ListData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
