using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the multiplayer hourly cash report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MPHourlyCashParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Whether cash given through debug means counts.
        /// </summary>
        [DataMember]
        public bool IncludeDebug { get; set; }
        #endregion // Properties
    } // MPHourlyCashParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
