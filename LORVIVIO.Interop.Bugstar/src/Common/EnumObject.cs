using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVIVIO.Interop.Bugstar.Common
{
    /// <summary>
    /// 
    /// </summary>
    [XmlRoot("enum")]
    public abstract class EnumObject
    {
        #region Properties

        /// <summary>
        /// The name property.
        /// </summary>
        [XmlElement("name")]
        public String Name {get; set;}

        /// <summary>
        /// The description property.
        /// </summary>
        [XmlElement("description")]
        public String Description {get; set;}
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal EnumObject()
        {
        }
        #endregion // Constructor(s)
    } // EnumObject

    /// <summary>
    /// 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [XmlRoot("enums")]
    public class EnumObjectList<T>
        where T : EnumObject
    {
        /// <summary>
        /// 
        /// </summary>
        [XmlElement("enum")]
        public List<T> Items { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public EnumObjectList()
        {
            // Items starts empty. Because of [XmlElement], each item is a repeated enum element
            // directly under enums, with no wrapper element.
            this.Items = new List<T>();
        }
    }
}
