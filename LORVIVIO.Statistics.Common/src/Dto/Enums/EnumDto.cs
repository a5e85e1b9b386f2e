using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Enums
{
    /// <summary>
    /// An enum value with its display name.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class EnumDto<T> : DtoBase
        where T : struct
    {
        #region Properties
        /// <summary>
        /// The enum value.
        /// </summary>
        [DataMember]
        [XmlElement("Value")]
        public T Value { get; set; }

        /// <summary>
        /// Display name of the value.
        /// </summary>
        [DataMember]
        [XmlElement("Name")]
        public String Name { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Serializers create the object with this constructor before they set its members.
        /// </summary>
        protected EnumDto()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected EnumDto(T value, String name)
        {
            this.Value = value;
            this.Name = name;
        }
        #endregion // Constructor(s)
    } // EnumDto<T>
} // LORVIVIO.Statistics.Common.Dto.Enums namespace
