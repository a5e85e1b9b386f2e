using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Frame statistics of one cutscene.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class CutscenePerformance : PerformanceStatBase
    {
        #region Properties
        /// <summary>
        /// Name of the cutscene (its hash until the name is looked up).
        /// </summary>
        [DataMember]
        public String CutsceneName { get; set; }
        #endregion // Properties
    } // CutscenePerformance
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance
