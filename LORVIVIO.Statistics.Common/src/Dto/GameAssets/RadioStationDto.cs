using System;
using XmlSerialization = System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a RadioStation.
    /// </summary>
    [XmlSerialization.XmlRoot("RadioStation")]
    [Serializable]
    [DataContract]
    public class RadioStationDto : GameAssetDtoBase
    {
        /// <summary>
        /// The friendly name for the radiostation this DTO object represents
        /// </summary>
        [DataMember]
        public String FriendlyName { get; set; }
    }
} 
