using System;
using System.Collections.Generic;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Object defining GraphML attributes (keys).
    /// </summary>
    public interface IHasAttributes
    {
        /// <summary>
        /// Attributes by identifier.
        /// </summary>
        IDictionary<String, Attribute> Attributes { get; }

        /// <summary>
        /// Returns whether the attribute is defined.
        /// </summary>
        bool HasAttribute(String id);

        /// <summary>
        /// Get an attribute by identifier.
        /// </summary>
        Attribute GetAttribute(String id);
    }

} // LORVIVIO.GraphML namespace
