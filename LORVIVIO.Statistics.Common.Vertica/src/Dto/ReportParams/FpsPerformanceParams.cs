using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the frame rate heatmap report: a level of the build, cut into square cells.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FpsPerformanceParams : PerformanceParams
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

        /// <summary>
        /// Number of the automated test the samples come from; null for all samples.
        /// </summary>
        [DataMember]
        public uint? AutomatedTestNumber { get; set; }

        /// <summary>
        /// Whether only samples taken off missions and cutscenes count.
        /// </summary>
        [DataMember]
        public bool OffMissionAndCutsceneOnly { get; set; }

        /// <summary>
        /// Game type the samples come from.
        /// </summary>
        [DataMember]
        public GameType GameType { get; set; }
        #endregion // Properties
    } // FpsPerformanceParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
