using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a Vector3 data entry.
    /// </summary>
    public interface IVector3Data : IData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        Vector3 Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IVector3Data {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
