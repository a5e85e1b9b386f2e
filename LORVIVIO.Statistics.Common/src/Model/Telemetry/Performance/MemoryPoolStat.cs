using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Peak use of one asset pool during one mission, over the telemetry samples of a build.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MemoryPoolStat
    {
        #region Properties
        [DataMember]
        public String PoolName { get; set; }

        [DataMember]
        public String MissionName { get; set; }

        [DataMember]
        public int NumSamples { get; set; }

        [DataMember]
        public uint MinPeak { get; set; }

        [DataMember]
        public double AvgPeak { get; set; }

        [DataMember]
        public uint MaxPeak { get; set; }
        #endregion // Properties
    } // MemoryPoolStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance namespace
