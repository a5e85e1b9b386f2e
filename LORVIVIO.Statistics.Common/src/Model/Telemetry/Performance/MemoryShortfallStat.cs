using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Physical and virtual memory shortfall in one map cell (X, Y), over the telemetry samples of a build and level.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MemoryShortfallStat
    {
        #region Properties
        [DataMember]
        public float X { get; set; }

        [DataMember]
        public float Y { get; set; }

        [DataMember]
        public int SampleSize { get; set; }

        [DataMember]
        public double MinPhysicalShortfall { get; set; }

        [DataMember]
        public double AvgPhysicalShortfall { get; set; }

        [DataMember]
        public double MaxPhysicalShortfall { get; set; }

        [DataMember]
        public double MinVirtualShortfall { get; set; }

        [DataMember]
        public double AvgVirtualShortfall { get; set; }

        [DataMember]
        public double MaxVirtualShortfall { get; set; }
        #endregion // Properties
    } // MemoryShortfallStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance namespace
