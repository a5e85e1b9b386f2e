using System;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Object referring to an attribute (key) by its identifier.
    /// </summary>
    public interface IKeyed
    {
        /// <summary>
        /// Attribute key.
        /// </summary>
        String Key { get; }
    }

} // LORVIVIO.GraphML namespace
