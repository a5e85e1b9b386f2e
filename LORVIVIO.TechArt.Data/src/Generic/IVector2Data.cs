using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a Vector2 data entry.
    /// </summary>
    public interface IVector2Data : IData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        Vector2 Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IVector2Data {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
