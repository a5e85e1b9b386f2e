namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using LORVIVIO.Model.Common.Report;

    /// <summary>
    /// Represents a single per vehicle stat.
    /// </summary>
    [Serializable]
    [DataContract]
    [ReportType]
    public class VehicleProfileStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// The name of the vehicle model.
        /// </summary>
        [DataMember]
        public String VehicleName { get; set; }

        /// <summary>
        /// The friendly name of this vehicle model.
        /// </summary>
        [DataMember]
        public String VehicleFriendlyName { get; set; }

        /// <summary>
        /// The name this vehicle set to.
        /// <remarks>
        /// This only has a class as that's where the data comes from.
        /// </remarks>
        /// </summary>
        [XmlIgnore]
        public String VehicleCategory { get; set; }

        /// <summary>
        /// The distance traveled for this instanced of his model.
        /// </summary>
        [DataMember]
        public float TotalDistanceDriven { get; set; }
        #endregion // Properties
    } // VehicleProfileStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
