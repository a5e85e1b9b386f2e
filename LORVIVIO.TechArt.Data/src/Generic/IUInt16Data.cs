using System;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a uint16 data entry.
    /// </summary>
    public interface IUInt16Data : IData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        UInt16 Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IUInt16Data {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
