using System;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Object with a name.
    /// </summary>
    public interface INamed
    {
        /// <summary>
        /// Name.
        /// </summary>
        String Name { get; }
    }

} // LORVIVIO.GraphML namespace
