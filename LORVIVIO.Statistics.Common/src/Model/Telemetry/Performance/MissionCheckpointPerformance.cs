using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Frame statistics of one checkpoint of a mission.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MissionCheckpointPerformance : PerformanceStatBase
    {
        #region Properties
        /// <summary>
        /// Name of the mission.
        /// </summary>
        [DataMember]
        public String MissionName { get; set; }

        /// <summary>
        /// Name of the checkpoint.
        /// </summary>
        [DataMember]
        public String CheckpointName { get; set; }
        #endregion // Properties
    } // MissionCheckpointPerformance
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance
