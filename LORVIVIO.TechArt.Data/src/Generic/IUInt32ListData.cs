using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a uint32 list value entry.
    /// </summary>
    public interface IUInt32ListData : IListData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyList<UInt32> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IUInt32ListData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
