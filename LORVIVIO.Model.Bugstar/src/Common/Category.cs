using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORVIVIO.Model.Bugstar.Common
{
    /// <summary>
    /// Represents an enumerated value that can be set on a bug.
    /// </summary>
    [XmlRoot("enum")]
    public abstract class EnumObject
    {
        /// <summary>
        /// The name of this value.
        /// </summary>
        [XmlElement("name")]
        public String Name { get; set; }

        /// <summary>
        /// The description of this value.
        /// </summary>
        [XmlElement("description")]
        public String Description { get; set; }

        /// <summary>
        /// Internal constructors mean only this assembly can create values, while XmlSerializer can
        /// still fill them from replies.
        /// </summary>
        internal EnumObject()
        {
        }
    }

    public class Category : EnumObject
    {
        internal Category()
        {
        }
    }

    /// <summary>
    /// Maps an "enums" reply with repeated "enum" elements. T picks which EnumObject subtype is
    /// built.
    /// </summary>
    [XmlRoot("enums")]
    public class EnumObjectList<T> where T : EnumObject
    {
        /// <summary>
        /// The list of items.
        /// </summary>
        [XmlElement("enum")]
        public List<T> Items { get; set; }

        /// <summary>
        /// A default constructor.
        /// </summary>
        public EnumObjectList()
        {
            // Never null, so an empty reply yields an empty list.
            Items = new List<T>();
        }
    }

} // LORVIVIO.Model.Bugstar.Common namespace
