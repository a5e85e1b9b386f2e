using System.Collections.Generic;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a vector2 list value entry.
    /// </summary>
    public interface IVector2ListData : IListData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyList<Vector2> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IVector2ListData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
