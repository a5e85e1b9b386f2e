using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// One multiplayer character among the highest ranked, with its experience.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class TopRankedGamer
    {
        #region Properties
        /// <summary>
        /// Gamer handle of the player.
        /// </summary>
        [DataMember]
        public String GamerHandle { get; set; }

        /// <summary>
        /// Platform the player is on.
        /// </summary>
        [DataMember]
        public TELLAVOPlatform Platform { get; set; }

        /// <summary>
        /// Slot of the character.
        /// </summary>
        [DataMember]
        public UInt32 CharacterSlot { get; set; }

        /// <summary>
        /// Id of the character.
        /// </summary>
        [DataMember]
        public UInt32 CharacterId { get; set; }

        /// <summary>
        /// Experience of the character.
        /// </summary>
        [DataMember]
        public UInt64 XP { get; set; }
        #endregion // Properties
    } // TopRankedGamer
} // LORVIVIO.Statistics.Common.Model.Telemetry
