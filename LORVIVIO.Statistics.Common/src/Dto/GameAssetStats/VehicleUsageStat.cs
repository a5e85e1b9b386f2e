using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// How far and how often one vehicle was driven, and by how many gamers.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class VehicleUsageStat
    {
        #region Properties
        /// <summary>
        /// Hash of the vehicle's name.
        /// </summary>
        [DataMember]
        public UInt32 Hash { get; set; }

        /// <summary>
        /// Total distance driven.
        /// </summary>
        [DataMember]
        public Double DistanceDriven { get; set; }

        /// <summary>
        /// Number of times the vehicle was driven.
        /// </summary>
        [DataMember]
        public UInt64 TimesDriven { get; set; }

        /// <summary>
        /// Number of gamers that drove the vehicle.
        /// </summary>
        [DataMember]
        public UInt64 UniqueGamers { get; set; }
        #endregion // Properties
    } // VehicleUsageStat
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
