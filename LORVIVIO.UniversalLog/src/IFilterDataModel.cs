using System;
using System.Collections.Generic;

namespace LORVIVIO.UniversalLog
{
    /// <summary>
    /// Data model interface specifically for the universal log projects that
    /// exposes universal log specific properties.
    /// </summary>
    public interface IFilterDataModel
    {
        /// <summary>
        /// Keyed by a string chosen by the data model, with one listener for each key.
        /// </summary>
        Dictionary<String, UniversalLogListener> Listeners { get; }
    }

} // LORVIVIO.UniversalLog namespace
