using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Peak, used and free memory of one memory store, over the telemetry samples of a build.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MemoryStoreStat
    {
        #region Properties
        /// <summary>
        /// Names the store that every figure below belongs to.
        /// </summary>
        [DataMember]
        public String StoreName { get; set; }

        /// <summary>
        /// Number of samples that each minimum, average and maximum below was taken over.
        /// </summary>
        [DataMember]
        public int NumSamples { get; set; }

        [DataMember]
        public uint MinPeak { get; set; }

        /// <summary>
        /// The averages are doubles, while the minimums and maximums are unsigned 32-bit integers,
        /// so an average can fall between whole values.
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
    } // MemoryStoreStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance namespace
