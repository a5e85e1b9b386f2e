using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the cutscene performance details report: one cutscene.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CutscenePerformanceDetailsParams : CutscenePerformanceParams
    {
        #region Properties
        /// <summary>
        /// Hash of the cutscene's name.
        /// </summary>
        [DataMember]
        public uint CutsceneHash { get; set; }
        #endregion // Properties
    } // CutscenePerformanceDetailsParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
