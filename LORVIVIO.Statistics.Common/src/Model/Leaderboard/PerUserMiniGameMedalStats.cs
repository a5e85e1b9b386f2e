using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Model.Leaderboard
{
    /// <summary>
    /// Mini game medals of one user.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class PerUserMiniGameMedalStats : PerUserStat<List<MiniGameMedalStat>>
    {

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="PerUserMiniGameMedalStats"/> class.
        /// </summary>
        public PerUserMiniGameMedalStats()
        {
        }

        /// <summary>
        /// Starts an empty list of mini game medals for a user.
        /// </summary>
        public PerUserMiniGameMedalStats(String gamerHandle, TELLAVOPlatform platform)
            : base(gamerHandle, platform, new List<MiniGameMedalStat>())
        {
        }
        #endregion // Constructor(s)
    } // PerUserMiniGameMedalStats
} // LORVIVIO.Statistics.Common.Model.Leaderboard
