using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a Vector4 data entry.
    /// </summary>
    public interface IVector4Data : IData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        Vector4 Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IVector4Data {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
