using System;
using System.Xml;

namespace LORVIVIO.Base.Interfaces
{

    /// <summary>
    /// Fully-manual serialise interface based on an XmlWriter.
    /// </summary>
    /// This base interface is designed for the serialisation of large
    /// objects/containers that cause the .NET framework XmlSerializer to 
    /// run out of memory.
    /// 
    /// It is recommended you never use the .NET XmlSerializer, and use
    /// XmlReader/XmlWriters directly.
    /// 
    [Obsolete]
    public interface iXmlSerialize
    {
        /// <summary>
        /// Serialise method for objects that support manual serialisation.
        /// </summary>
        /// <param name="xmlWriter">XmlWriter to which to serialise.</param>
        void SerializeXml(XmlWriter xmlWriter);
    }

} // LORVIVIO.Base.Interfaces namespace
