using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// How far and how often the vehicles of one category were driven, with the stats of each vehicle.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class VehicleCategoryUsageStat
    {
        #region Properties
        /// <summary>
        /// Category of the vehicles.
        /// </summary>
        [DataMember]
        public VehicleCategory Category { get; set; }

        /// <summary>
        /// Total distance driven.
        /// </summary>
        [DataMember]
        public Double DistanceDriven { get; set; }

        /// <summary>
        /// Number of times vehicles of the category were driven.
        /// </summary>
        [DataMember]
        public UInt64 TimesDriven { get; set; }

        /// <summary>
        /// Number of gamers that drove vehicles of the category.
        /// </summary>
        [DataMember]
        public UInt64 UniqueGamers { get; set; }

        /// <summary>
        /// Stats of each vehicle of the category.
        /// </summary>
        [DataMember]
        public List<VehicleUsageStat> PerVehicleStats { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="VehicleCategoryUsageStat"/> class.
        /// </summary>
        public VehicleCategoryUsageStat()
        {
            PerVehicleStats = new List<VehicleUsageStat>();
        }
        #endregion // Constructor(s)
    } // VehicleCategoryUsageStat
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
