using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto
{
    /// <summary>
    /// A collection of <see cref="NameHashDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("NameHashes"),
    DataContract(Name = "NameHashes"),
    Serializable]
    public class NameHashDtos : IDtos<NameHashDto>
    {
        #region Properties
        /// <summary>
        /// The names and hashes in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("NameHash")]
        public List<NameHashDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public NameHashDtos()
        {
            this.Items = new List<NameHashDto>();
        }
        #endregion // Constructor(s)
    } // NameHashDtos
} // LORVIVIO.Statistics.Common.Dto
