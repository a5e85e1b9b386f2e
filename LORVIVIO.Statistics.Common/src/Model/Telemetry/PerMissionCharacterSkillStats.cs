using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Average skill levels of each single player character in one mission.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class PerMissionCharacterSkillStats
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
        /// Skills of Michael.
        /// </summary>
        [DataMember]
        public CharacterSkillStats Michael { get; set; }

        /// <summary>
        /// Skills of Franklin.
        /// </summary>
        [DataMember]
        public CharacterSkillStats Franklin { get; set; }

        /// <summary>
        /// Skills of Trevor.
        /// </summary>
        [DataMember]
        public CharacterSkillStats Trevor { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="PerMissionCharacterSkillStats"/> class.
        /// </summary>
        public PerMissionCharacterSkillStats()
        {
            Michael = new CharacterSkillStats();
            Franklin = new CharacterSkillStats();
            Trevor = new CharacterSkillStats();
        }
        #endregion // Constructor(s)
    } // PerMissionCharacterSkillStats
} // LORVIVIO.Statistics.Common.Model.Telemetry
