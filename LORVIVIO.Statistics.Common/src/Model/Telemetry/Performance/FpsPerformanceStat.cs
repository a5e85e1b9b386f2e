/*
 * Report row for one map cell of a build and level, holding frame rate and per-frame timings and
 * counts. Each value is given as a minimum, average and maximum over SampleSize telemetry samples.
 * All members are plain settable properties, serialised by data contract or as binary.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Frame rate and frame timings in one map cell (X, Y), over the telemetry samples of a build and level.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FpsPerformanceStat
    {
        #region Properties
        /// <summary>
        /// The cell position on the map, stored as floats.
        /// </summary>
        [DataMember]
        public float X { get; set; }

        [DataMember]
        public float Y { get; set; }

        /// <summary>
        /// Number of samples behind every min, avg and max value below; for example, 4 samples at
        /// 30, 40, 50 and 60 fps give MinFps 30, AvgFps 45 and MaxFps 60.
        /// </summary>
        [DataMember]
        public int SampleSize { get; set; }

        [DataMember]
        public float MinFps { get; set; }

        [DataMember]
        public float AvgFps { get; set; }

        [DataMember]
        public float MaxFps { get; set; }

        [DataMember]
        public float MinUpdateTime { get; set; }

        [DataMember]
        public float AvgUpdateTime { get; set; }

        [DataMember]
        public float MaxUpdateTime { get; set; }

        [DataMember]
        public float MinDrawTime { get; set; }

        [DataMember]
        public float AvgDrawTime { get; set; }

        [DataMember]
        public float MaxDrawTime { get; set; }

        [DataMember]
        public float MinGpuTime { get; set; }

        [DataMember]
        public float AvgGpuTime { get; set; }

        [DataMember]
        public float MaxGpuTime { get; set; }

        /// <summary>
        /// Counts are stored as floats so that their averages can hold fractions; for example,
        /// index counts of 3 and 4 average 3.5.
        /// </summary>
        [DataMember]
        public float MinIndexCount { get; set; }

        [DataMember]
        public float AvgIndexCount { get; set; }

        [DataMember]
        public float MaxIndexCount { get; set; }

        [DataMember]
        public float MinGBufferIndexCount { get; set; }

        [DataMember]
        public float AvgGBufferIndexCount { get; set; }

        [DataMember]
        public float MaxGBufferIndexCount { get; set; }

        [DataMember]
        public float MinObjectCount { get; set; }

        [DataMember]
        public float AvgObjectCount { get; set; }

        [DataMember]
        public float MaxObjectCount { get; set; }

        [DataMember]
        public float MinDrawcallCount { get; set; }

        [DataMember]
        public float AvgDrawcallCount { get; set; }

        [DataMember]
        public float MaxDrawcallCount { get; set; }
        #endregion // Properties
    } // FpsPerformanceStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance namespace
