using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a string list value entry.
    /// </summary>
    public interface IStringListData : IListData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyList<String> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IStringListData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
