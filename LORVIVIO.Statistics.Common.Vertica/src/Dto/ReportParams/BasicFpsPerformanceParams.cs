using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the frame rate heatmap report over players' telemetry.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BasicFpsPerformanceParams : TelemetryParams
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
        /// Whether only samples taken in freeroam count.
        /// </summary>
        [DataMember]
        public bool FreeroamOnly { get; set; }

        /// <summary>
        /// Match types the samples must come from; empty for all.
        /// </summary>
        [DataMember]
        public IList<MatchType> MatchTypeRestrictions { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public BasicFpsPerformanceParams()
        {
            MatchTypeRestrictions = new List<MatchType>();
        }
        #endregion // Constructor(s)
    } // BasicFpsPerformanceParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
