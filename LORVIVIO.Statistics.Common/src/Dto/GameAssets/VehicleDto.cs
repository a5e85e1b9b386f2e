using System;
using XmlSerialization = System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a Vehicle.
    /// </summary>
    [XmlSerialization.XmlRoot("Vehicle")]
    [Serializable]
    [DataContract]
    public class VehicleDto : GameAssetDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the categories this vehicle falls under.
        /// </summary>
        [DataMember]
        public String Category { get; set; }

        /// <summary>
        /// Gets or sets the friendly name for this vehicle.
        /// </summary>
        [DataMember]
        public String FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the game name for this vehicle. This is the name
        /// that the vehicle has in the game.
        /// </summary>
        [DataMember]
        public String GameName { get; set; }
        #endregion
    }
} 
