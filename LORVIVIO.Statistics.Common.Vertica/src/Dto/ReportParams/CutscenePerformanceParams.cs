using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the cutscene performance report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CutscenePerformanceParams : PerformanceParams
    {
        #region Properties
        /// <summary>
        /// First hour of the day the samples may come from.
        /// </summary>
        [DataMember]
        public uint StartHour { get; set; }

        /// <summary>
        /// Last hour of the day the samples may come from.
        /// </summary>
        [DataMember]
        public uint EndHour { get; set; }

        /// <summary>
        /// Percentile below which samples are left out.
        /// </summary>
        [DataMember]
        public uint LowerPercentileClamp { get; set; }

        /// <summary>
        /// Percentile above which samples are left out.
        /// </summary>
        [DataMember]
        public uint UpperPercentileClamp { get; set; }
        #endregion // Properties
    } // CutscenePerformanceParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
