using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Attempts at one mission: how many, how long they took and how they ended.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MissionAttemptStat
    {
        #region Properties
        /// <summary>
        /// Name of the mission; the telemetry's name until it is swapped for the mission's own name.
        /// </summary>
        [DataMember]
        public String MissionName { get; set; }

        /// <summary>
        /// Id of the mission, filled in from the game assets.
        /// </summary>
        [DataMember]
        public String MissionId { get; set; }

        /// <summary>
        /// Number of attempts.
        /// </summary>
        [DataMember]
        public UInt64 TotalAttempts { get; set; }

        /// <summary>
        /// Total time of the attempts.
        /// </summary>
        [DataMember]
        public UInt64 TotalTime { get; set; }

        /// <summary>
        /// Number of attempts that passed.
        /// </summary>
        [DataMember]
        public UInt64 TotalPassed { get; set; }

        /// <summary>
        /// Number of attempts that failed.
        /// </summary>
        [DataMember]
        public UInt64 TotalFailed { get; set; }

        /// <summary>
        /// Number of attempts that were cancelled.
        /// </summary>
        [DataMember]
        public UInt64 TotalCancelled { get; set; }

        /// <summary>
        /// Number of attempts with any other result.
        /// </summary>
        [DataMember]
        public UInt64 TotalUnknown { get; set; }
        #endregion // Properties
    } // MissionAttemptStat
} // LORVIVIO.Statistics.Common.Model.Telemetry
