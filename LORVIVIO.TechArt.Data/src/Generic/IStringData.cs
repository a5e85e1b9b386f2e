using System;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a String data entry.
    /// </summary>
    public interface IStringData : IData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        String Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IStringData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
