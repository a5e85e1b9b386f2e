/*
 * Holds build DTOs under the name Builds, so the same collection serializes through XmlSerializer,
 * the data contract serializer and binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    [XmlRoot("Builds"),
    DataContract(Name = "Builds"), 
    Serializable]
    public class BuildDtos : IDtos<BuildDto>
    {
        #region Properties
        [DataMember]
        [XmlElement("Build")]
        public List<BuildDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public BuildDtos()
        {
            this.Items = new List<BuildDto>();
        }
        #endregion // Constructor(s)
    } // BuildDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
