using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a dictionary entry with a string key and a data value.
    /// </summary>
    public interface IStringKeyDataValueDictionaryData : IData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyDictionary<String, IData> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IStringKeyDataValueDictionaryData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
