using System;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{

    /// <summary>
    /// A DTO object that represents a VehicleStat.
    /// </summary>
    [XmlSerialization.XmlRoot("VehicleStat")]
    [Serializable]
    public class VehicleStatDto : GameAssetStatDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the statistic id for the vehicle that this vehicle statistic
        /// belongs to.
        /// </summary>
        [XmlSerialization.XmlElement("VehicleId")]
        public Nullable<Int64> VehicleId { get; set; }

        /// <summary>
        /// Gets or sets the amount of doors this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("DoorCount")]
        public Nullable<Int32> DoorCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of elevators this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("ElevatorCount")]
        public Nullable<Int32> ElevatorCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of extras this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("ExtraCount")]
        public Nullable<Int32> ExtraCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of handlebars this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("HandlebarCount")]
        public Nullable<Int32> HandlebarCount { get; set; }

        /// <summary>
        /// Gets or sets whether this vehicle has a lod1 model or not.
        /// </summary>
        [XmlSerialization.XmlElement("HasLod1")]
        public Boolean HasLod1 { get; set; }

        /// <summary>
        /// Gets or sets whether this vehicle has a lod2 model or not.
        /// </summary>
        [XmlSerialization.XmlElement("HasLod2")]
        public Boolean HasLod2 { get; set; }

        /// <summary>
        /// Gets or sets the amount of lights this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("LightCount")]
        public Nullable<Int32> LightCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of propellers this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("PropellerCount")]
        public Nullable<Int32> PropellerCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of rotors this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("RotorCount")]
        public Nullable<Int32> RotorCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of rudders this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("RudderCount")]
        public Nullable<Int32> RudderCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of seats this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("SeatCount")]
        public Nullable<Int32> SeatCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of wheels this vehicle has.
        /// </summary>
        [XmlSerialization.XmlElement("WheelCount")]
        public Nullable<Int32> WheelCount { get; set; }

        #endregion
    }
}
