using System;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{

    /// <summary>
    /// A DTO object that represents a Level.
    /// </summary>
    [XmlRoot("Level")]
    [Serializable]
    [DataContract]
    public class LevelDto : GameAssetDtoBase
    {
        /// <summary>
        /// Gets or sets the description for this level.
        /// </summary>
        [DataMember]
        [XmlElement("Description")]
        public String Description { get; set; }

        /// <summary>
        /// Gets or sets the unique level index for this level.
        /// </summary>
        [DataMember]
        [XmlElement("LevelIdx")]
        public Nullable<UInt32> LevelIdx { get; set; }
    }
} 
