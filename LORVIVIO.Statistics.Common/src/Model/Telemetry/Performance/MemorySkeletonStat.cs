/*
 * Report row for one mission, holding the peak skeleton counts for vehicles, peds, objects,
 * buildings and their total. Each count is given as a minimum, average and maximum over NumSamples
 * telemetry samples of a build.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Peak skeleton counts (vehicles, peds, objects, buildings, total) during one mission, over the telemetry samples of a build.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MemorySkeletonStat
    {
        #region Properties
        [DataMember]
        public String MissionName { get; set; }

        [DataMember]
        public int NumSamples { get; set; }

        /// <summary>
        /// Minimum and maximum peaks are whole counts, while the averages are doubles because a
        /// mean of whole peaks need not be whole; for example, peaks of 10 and 13 average 11.5.
        /// </summary>
        [DataMember]
        public uint MinVehiclesPeak { get; set; }

        [DataMember]
        public double AvgVehiclesPeak { get; set; }

        [DataMember]
        public uint MaxVehiclesPeak { get; set; }

        [DataMember]
        public uint MinPedsPeak { get; set; }

        [DataMember]
        public double AvgPedsPeak { get; set; }

        [DataMember]
        public uint MaxPedsPeak { get; set; }

        [DataMember]
        public uint MinObjectsPeak { get; set; }

        [DataMember]
        public double AvgObjectsPeak { get; set; }

        [DataMember]
        public uint MaxObjectsPeak { get; set; }

        [DataMember]
        public uint MinBuildingsPeak { get; set; }

        [DataMember]
        public double AvgBuildingsPeak { get; set; }

        [DataMember]
        public uint MaxBuildingsPeak { get; set; }

        [DataMember]
        public uint MinTotalPeak { get; set; }

        [DataMember]
        public double AvgTotalPeak { get; set; }

        [DataMember]
        public uint MaxTotalPeak { get; set; }
        #endregion // Properties
    } // MemorySkeletonStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance namespace
