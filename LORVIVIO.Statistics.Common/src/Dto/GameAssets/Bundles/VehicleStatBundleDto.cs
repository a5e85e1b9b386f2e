using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// A DTO object used to transport vehicle stat bundle data from the statistics server.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlSerialization.XmlRoot("VehicleStatBundle")]
    public class VehicleStatBundleDto : GameAssetStatBundleDtoBase
    {
        /// <summary>
        /// Game name of the vehicle this stat bundle describes.
        /// </summary>
        [DataMember]
        public String GameName { get; set; }

        /// <summary>
        /// Gets or sets the amount of polygons this entity has.
        /// </summary>
        [DataMember]
        public Int32 PolyCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of collision objects this entity has.
        /// </summary>
        [DataMember]
        public Int32 CollisionCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of bones this entity has.
        /// </summary>
        [DataMember]
        public Int32 BoneCount { get; set; }

        /// <summary>
        /// The counts below are per vehicle part. Each one is a plain Int32 contract member, so a
        /// missing value is sent as 0 rather than null.
        /// </summary>
        [DataMember]
        public Int32 DoorCount { get; set; }

        [DataMember]
        public Int32 ElevatorCount { get; set; }

        [DataMember]
        public Int32 ExtraCount { get; set; }

        [DataMember]
        public Int32 HandlebarCount { get; set; }

        /// <summary>
        /// Marks whether each LOD level exists. A missing value defaults to false.
        /// </summary>
        [DataMember]
        public Boolean HasLod1 { get; set; }

        [DataMember]
        public Boolean HasLod2 { get; set; }

        [DataMember]
        public Boolean HasLod3 { get; set; }

        [DataMember]
        public Int32 LightCount { get; set; }

        [DataMember]
        public Int32 PropellerCount { get; set; }

        [DataMember]
        public Int32 RotorCount { get; set; }

        [DataMember]
        public Int32 RudderCount { get; set; }

        [DataMember]
        public Int32 SeatCount { get; set; }

        [DataMember]
        public Int32 WheelCount { get; set; }

        /// <summary>
        /// Gets or sets the platform stat list associated with the entity this stat item
        /// represents.
        /// </summary>
        [XmlSerialization.XmlArray("VehiclePlatformStats")]
        [DataMember]
        [XmlSerialization.XmlArrayItem("VehiclePlatformStat")]
        public List<VehiclePlatformStatBundleDto> VehiclePlatformStats { get; set; }
    }
} 
