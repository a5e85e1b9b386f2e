using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the memory shortfall heatmap report: a level of the build, cut into square
    /// cells.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MemoryShortfallParams : PerformanceParams
    {
        #region Properties
        /// <summary>
        /// Hash of the level the telemetry came from.
        /// </summary>
        [DataMember]
        public uint Level { get; set; }

        /// <summary>
        /// Size of the map cells the samples are grouped into.
        /// </summary>
        [DataMember]
        public uint Resolution { get; set; }
        #endregion // Properties
    } // MemoryShortfallParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
