using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Average cash of each single player character in one mission.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class PerMissionCharacterCashStats
    {
        #region Properties
        /// <summary>
        /// Name of the mission.
        /// </summary>
        [DataMember]
        public String MissionName { get; set; }

        /// <summary>
        /// Id of the mission, filled in from the game assets.
        /// </summary>
        [DataMember]
        public String MissionId { get; set; }

        /// <summary>
        /// Average cash of Michael.
        /// </summary>
        [DataMember]
        public Single Michael { get; set; }

        /// <summary>
        /// Average cash of Franklin.
        /// </summary>
        [DataMember]
        public Single Franklin { get; set; }

        /// <summary>
        /// Average cash of Trevor.
        /// </summary>
        [DataMember]
        public Single Trevor { get; set; }
        #endregion // Properties
    } // PerMissionCharacterCashStats
} // LORVIVIO.Statistics.Common.Model.Telemetry
