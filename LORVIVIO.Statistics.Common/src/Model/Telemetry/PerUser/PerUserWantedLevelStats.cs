using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.PerUser
{
    /// <summary>
    /// Wanted levels one user reached.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class PerUserWantedLevelStats : PerUserStat<List<WantedLevelStat>>
    {

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="PerUserWantedLevelStats"/> class.
        /// </summary>
        public PerUserWantedLevelStats()
        {
        }

        /// <summary>
        /// Starts an empty list of wanted levels for a user.
        /// </summary>
        public PerUserWantedLevelStats(String gamerHandle, TELLAVOPlatform platform)
            : base(gamerHandle, platform, new List<WantedLevelStat>())
        {
        }
        #endregion // Constructor(s)
    } // PerUserWantedLevelStats
} // LORVIVIO.Statistics.Common.Model.Telemetry.PerUser
