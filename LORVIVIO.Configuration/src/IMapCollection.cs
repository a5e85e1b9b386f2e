namespace LORVIVIO.Configuration
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 
    /// </summary>
    public interface IMapCollection : IEnumerable<IMap>
    {
        /// <summary>
        /// Gets the configured maps based around the maps name.
        /// </summary>
        IMap this[string name] { get; set; }

        /// <summary>
        /// Adds a new background map to this collection
        /// </summary>
        void AddMap(String name, IMap map);

        /// <summary>
        /// Gets a specific map from this collection that has the specified name. null 
        /// if a matching map was not found.
        /// </summary>
        bool TryGetMap(String name, out IMap map);
    } // IMapCollection
} // LORVIVIO.Configuration
