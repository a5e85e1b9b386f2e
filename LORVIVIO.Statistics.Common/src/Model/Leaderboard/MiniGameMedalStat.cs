using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Leaderboard
{
    /// <summary>
    /// Medals one player won in one mini game.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MiniGameMedalStat
    {
        #region Properties
        /// <summary>
        /// Name of the mini game.
        /// </summary>
        [DataMember]
        public String MiniGameName { get; set; }

        /// <summary>
        /// Highest medal won (see MiniGameMedalRewardType).
        /// </summary>
        [DataMember]
        public UInt32 HighestMedal { get; set; }

        /// <summary>
        /// Number of bronze medals won.
        /// </summary>
        [DataMember]
        public UInt32 BronzeMedals { get; set; }

        /// <summary>
        /// Number of silver medals won.
        /// </summary>
        [DataMember]
        public UInt32 SilverMedals { get; set; }

        /// <summary>
        /// Number of gold medals won.
        /// </summary>
        [DataMember]
        public UInt32 GoldMedals { get; set; }
        #endregion // Properties
    } // MiniGameMedalStat
} // LORVIVIO.Statistics.Common.Model.Leaderboard
