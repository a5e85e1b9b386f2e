/*
 * Holds one row of the memory stores summary report: per store name, the sample count and the
 * minimum, average and maximum of peak, used and free.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    [Serializable]
    [DataContract]
    [ReportType(Enum="SummaryTelemetryMemoryStoresReport", StatsEnumNamespace="LORVIVIO.Statistics.Common.Dto.Telemetry.Raw")]
    public class TelemetryMemoryStoreQueryDto
    {
        #region Properties
        /// <summary>
        /// A string here, whereas the raw TelemetryMemoryStoreDto carries the store name as a uint.
        /// </summary>
        [DataMember]
        public String StoreName { get; set; }

        [DataMember]
        public int NumSamples { get; set; }

        [DataMember]
        public uint MinPeak { get; set; }

        /// <summary>
        /// Averages are double so fractional means are kept rather than truncated to whole units.
        /// </summary>
        [DataMember]
        public double AvgPeak { get; set; }

        [DataMember]
        public uint MaxPeak { get; set; }

        [DataMember]
        public uint MinUsed { get; set; }

        [DataMember]
        public double AvgUsed { get; set; }

        [DataMember]
        public uint MaxUsed { get; set; }

        [DataMember]
        public uint MinFree { get; set; }

        [DataMember]
        public double AvgFree { get; set; }

        [DataMember]
        public uint MaxFree { get; set; }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
