/*
 * Holds one row of the memory skeleton summary report for a mission: how many samples were
 * aggregated and, for vehicles, peds, objects, buildings and the total, the minimum, average and
 * maximum of the recorded peak values.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry memory skeleton summary DTO object; used for Extract report.
    /// </summary>
    [Serializable]
    [DataContract]
    [ReportType(Enum="SummaryTelemetryMemorySkeletonReport", StatsEnumNamespace="LORVIVIO.Statistics.Common.Dto.Telemetry.Raw")]
    public class TelemetryMemorySkeletonQueryDto : EntityDtoBase
    {
        /// <summary>
        /// Mission the row is grouped by.
        /// </summary>
        [DataMember]
        public string MissionName { get; set; }

        /// <summary>
        /// Number of samples the min, average and max values below were computed over.
        /// </summary>
        [DataMember]
        public int NumSamples { get; set; }

        [DataMember]
        public uint MinVehiclesPeak { get; set; }

        /// <summary>
        /// Averages are double so a fractional mean survives; peaks of 3 and 4 average to 3.5,
        /// which a uint would truncate to 3.
        /// </summary>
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

    } // TelemetryMemorySkeletonQueryDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
