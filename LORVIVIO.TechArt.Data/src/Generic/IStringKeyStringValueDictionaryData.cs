using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Represents a dictionary entry with a string key and a string value.
    /// </summary>
    public interface IStringKeyStringValueDictionaryData : IData
    {
        /// <summary>
        /// The data available through this entry.
        /// </summary>
        IReadOnlyDictionary<String, String> Value { get; }
    } // LORVIVIO.TechArt.Data.Generic.IStringKeyStringValueDictionaryData {Interface}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
