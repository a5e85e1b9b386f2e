using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the per-user telemetry reports.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PerUserTelemetryParams : PerUserParams
    {
        #region Properties
        /// <summary>
        /// Build versions the telemetry must come from; empty for all builds.
        /// </summary>
        [DataMember]
        public List<uint> Builds { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public PerUserTelemetryParams()
        {
            Builds = new List<uint>();
        }
        #endregion // Constructor(s)
    } // PerUserTelemetryParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
