using System;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a uint32 data entry.
    /// </summary>
    public interface IUInt32Data : IData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        UInt32 Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IUInt32Data {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
