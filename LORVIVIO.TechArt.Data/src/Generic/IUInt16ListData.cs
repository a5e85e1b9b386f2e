using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a uint16 list value entry.
    /// </summary>
    public interface IUInt16ListData : IListData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyList<UInt16> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IUInt16ListData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
