using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Frame statistics of a group of telemetry samples: the lowest, average and highest of each measure.
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class PerformanceStatBase
    {
        #region Properties
        /// <summary>
        /// Number of samples.
        /// </summary>
        [DataMember]
        public Int32 SampleSize { get; set; }

        /// <summary>
        /// Lowest frame rate of the samples.
        /// </summary>
        [DataMember]
        public Single MinFps { get; set; }

        /// <summary>
        /// Average frame rate of the samples.
        /// </summary>
        [DataMember]
        public Single AvgFps { get; set; }

        /// <summary>
        /// Highest frame rate of the samples.
        /// </summary>
        [DataMember]
        public Single MaxFps { get; set; }

        /// <summary>
        /// Lowest update time of the samples.
        /// </summary>
        [DataMember]
        public Single MinUpdateTime { get; set; }

        /// <summary>
        /// Average update time of the samples.
        /// </summary>
        [DataMember]
        public Single AvgUpdateTime { get; set; }

        /// <summary>
        /// Highest update time of the samples.
        /// </summary>
        [DataMember]
        public Single MaxUpdateTime { get; set; }

        /// <summary>
        /// Lowest draw time of the samples.
        /// </summary>
        [DataMember]
        public Single MinDrawTime { get; set; }

        /// <summary>
        /// Average draw time of the samples.
        /// </summary>
        [DataMember]
        public Single AvgDrawTime { get; set; }

        /// <summary>
        /// Highest draw time of the samples.
        /// </summary>
        [DataMember]
        public Single MaxDrawTime { get; set; }

        /// <summary>
        /// Lowest GPU time of the samples.
        /// </summary>
        [DataMember]
        public Single MinGpuTime { get; set; }

        /// <summary>
        /// Average GPU time of the samples.
        /// </summary>
        [DataMember]
        public Single AvgGpuTime { get; set; }

        /// <summary>
        /// Highest GPU time of the samples.
        /// </summary>
        [DataMember]
        public Single MaxGpuTime { get; set; }

        /// <summary>
        /// Lowest index count of the samples.
        /// </summary>
        [DataMember]
        public Single MinIndexCount { get; set; }

        /// <summary>
        /// Average index count of the samples.
        /// </summary>
        [DataMember]
        public Single AvgIndexCount { get; set; }

        /// <summary>
        /// Highest index count of the samples.
        /// </summary>
        [DataMember]
        public Single MaxIndexCount { get; set; }

        /// <summary>
        /// Lowest gbuffer index count of the samples.
        /// </summary>
        [DataMember]
        public Single MinGBufferIndexCount { get; set; }

        /// <summary>
        /// Average gbuffer index count of the samples.
        /// </summary>
        [DataMember]
        public Single AvgGBufferIndexCount { get; set; }

        /// <summary>
        /// Highest gbuffer index count of the samples.
        /// </summary>
        [DataMember]
        public Single MaxGBufferIndexCount { get; set; }

        /// <summary>
        /// Lowest object count of the samples.
        /// </summary>
        [DataMember]
        public Single MinObjectCount { get; set; }

        /// <summary>
        /// Average object count of the samples.
        /// </summary>
        [DataMember]
        public Single AvgObjectCount { get; set; }

        /// <summary>
        /// Highest object count of the samples.
        /// </summary>
        [DataMember]
        public Single MaxObjectCount { get; set; }

        /// <summary>
        /// Lowest draw call count of the samples.
        /// </summary>
        [DataMember]
        public Single MinDrawcallCount { get; set; }

        /// <summary>
        /// Average draw call count of the samples.
        /// </summary>
        [DataMember]
        public Single AvgDrawcallCount { get; set; }

        /// <summary>
        /// Highest draw call count of the samples.
        /// </summary>
        [DataMember]
        public Single MaxDrawcallCount { get; set; }
        #endregion // Properties
    } // PerformanceStatBase
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance
