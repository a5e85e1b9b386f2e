using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the telemetry reports that group their results over time.
    /// </summary>
    [Serializable]
    [DataContract]
    public class HistoricalTelemetryParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Length of the time periods the results are grouped into.
        /// </summary>
        [DataMember]
        public DateTimeGroupMode GroupMode { get; set; }
        #endregion // Properties
    } // HistoricalTelemetryParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
