/*
 * Holds used, free and peak memory for one named resource within one named mission. Each of the
 * three measures is kept as a lowest, average and highest value over a shared sample count, as
 * plain serialized data with no logic.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Used, free and peak memory of one resource during one mission, over the telemetry samples of a build.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MemoryUsageStat
    {
        #region Properties
        [DataMember]
        public String ResourceName { get; set; }

        [DataMember]
        public String MissionName { get; set; }

        /// <summary>
        /// Number of samples behind each minimum, average and maximum below.
        /// </summary>
        [DataMember]
        public int NumSamples { get; set; }

        /// <summary>
        /// The minimums and maximums are signed 64-bit values, wider than the unsigned 32-bit ones
        /// of MemoryStoreStat.
        /// </summary>
        [DataMember]
        public long MinUsed { get; set; }

        /// <summary>
        /// The averages are single-precision floats, so a large average keeps fewer significant
        /// digits than the long minimum and maximum.
        /// </summary>
        [DataMember]
        public float AvgUsed { get; set; }

        [DataMember]
        public long MaxUsed { get; set; }

        [DataMember]
        public long MinFree { get; set; }

        [DataMember]
        public float AvgFree { get; set; }

        [DataMember]
        public long MaxFree { get; set; }

        [DataMember]
        public long MinPeak { get; set; }

        [DataMember]
        public float AvgPeak { get; set; }

        [DataMember]
        public long MaxPeak { get; set; }
        #endregion // Properties
    } // MemoryUsageStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance namespace
