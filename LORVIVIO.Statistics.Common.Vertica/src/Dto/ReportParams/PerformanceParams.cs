using System;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the performance reports: the build, platform and build configuration the
    /// telemetry came from.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PerformanceParams
    {
        #region Properties
        /// <summary>
        /// Version number of the build.
        /// </summary>
        [DataMember]
        public uint Build { get; set; }

        /// <summary>
        /// Platform whose telemetry is reported on.
        /// </summary>
        [DataMember]
        public TELLAVOPlatform Platform { get; set; }

        /// <summary>
        /// Build configuration the game ran in.
        /// </summary>
        [DataMember]
        public BuildConfig BuildConfig { get; set; }
        #endregion // Properties
    } // PerformanceParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
