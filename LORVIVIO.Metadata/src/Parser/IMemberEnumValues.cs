using System.Collections.Generic;
using System.Xml;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Interface definition for members that can hold a list of enum values.
    /// </summary>
    public interface IMemberEnumValues : IMember, System.Xml.IXmlLineInfo
    {
        /// <summary>
        /// Metadata member's enum type name.
        /// </summary>
        string EnumType { get; }

        /// <summary>
        /// Metadata member's values (enum string names and values).
        /// </summary>
        Dictionary<string, long> Values { get; set; }            
    }

} // End namespace
