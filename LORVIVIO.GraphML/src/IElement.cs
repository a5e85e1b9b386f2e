using System;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// GraphML element with an identifier.
    /// </summary>
    public interface IElement
    {
        /// <summary>
        /// Unique id.
        /// </summary>
        String ID { get; }

        /// <summary>
        /// Qualified unique id.
        /// </summary>
        String QualifiedID { get; }
    }

} // LORVIVIO.GraphML namespace
