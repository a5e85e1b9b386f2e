using System;

namespace LORVIVIO.Base.Interfaces
{

    /// <summary>
    /// Interface to implement for XML serialization.
    /// </summary>
    [Obsolete]
    public interface iXmlSerializableObject
    {
        /// <summary>
        /// Save the object as an XML file.
        /// </summary>
        /// <param name="filename">Filename to save to.</param>
        void SaveXml(String filename);

        /// <summary>
        /// Create and populate the object as an XML file.
        /// </summary>
        /// <param name="filename">Filename to load from.</param>
        void LoadXml(String filename);
    }
} // LORVIVIO.Base.Interfaces namespace
