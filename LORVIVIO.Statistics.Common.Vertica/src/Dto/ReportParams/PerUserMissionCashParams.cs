using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the per-user mission cash report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PerUserMissionCashParams : PerUserTelemetryParams
    {
        #region Properties
        /// <summary>
        /// Names of the missions to report on; empty for all missions.
        /// </summary>
        [DataMember]
        public List<String> MissionNames { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public PerUserMissionCashParams()
        {
            MissionNames = new List<String>();
        }
        #endregion // Constructor(s)
    } // PerUserMissionCashParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
