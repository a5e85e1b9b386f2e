using System;
using System.Xml;

namespace LORVIVIO.Base.Interfaces
{

    /// <summary>
    /// Fully-manual deserialise interface based on an XmlReader.
    /// </summary>
    /// This base interface is designed for the serialisation of large
    /// objects/containers that cause the .NET framework XmlSerializer to 
    /// run out of memory.
    /// 
    /// It is recommended you never use the .NET XmlSerializer, and use
    /// XmlReader/XmlWriters directly.
    /// 
    [Obsolete]
    public interface iXmlDeserialize
    {
        /// <summary>
        /// Deserialise method for objects that support manual deserialisation.
        /// </summary>
        /// <param name="xmlReader">XmlReader from which to deserialise.</param>
        void DeserializeXml(XmlReader xmlReader);
    }

} // LORVIVIO.Base.Interfaces namespace
