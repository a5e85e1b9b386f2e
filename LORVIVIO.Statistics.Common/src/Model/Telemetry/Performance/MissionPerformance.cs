using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Performance
{
    /// <summary>
    /// Frame statistics of one mission, with those of its checkpoints.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class MissionPerformance : PerformanceStatBase
    {
        #region Properties
        /// <summary>
        /// Name of the mission.
        /// </summary>
        [DataMember]
        public String MissionName { get; set; }

        /// <summary>
        /// Frame statistics of the mission's checkpoints.
        /// </summary>
        [DataMember]
        public List<MissionCheckpointPerformance> CheckpointPerformances { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="MissionPerformance"/> class.
        /// </summary>
        public MissionPerformance()
        {
            CheckpointPerformances = new List<MissionCheckpointPerformance>();
        }
        #endregion // Constructor(s)
    } // MissionPerformance
} // LORVIVIO.Statistics.Common.Model.Telemetry.Performance
