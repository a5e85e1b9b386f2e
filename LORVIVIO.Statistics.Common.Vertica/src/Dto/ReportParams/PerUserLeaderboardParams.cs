using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the per-user leaderboard reports.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PerUserLeaderboardParams : PerUserParams
    {
        #region Properties
        /// <summary>
        /// Leaderboard version to read for a gamer handle on a platform, where it differs from the platform's configured version.
        /// </summary>
        [DataMember]
        public Dictionary<Tuple<String, TELLAVOPlatform>, uint> GamerHandleLeaderboardVersions { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public PerUserLeaderboardParams()
        {
            GamerHandleLeaderboardVersions = new Dictionary<Tuple<String, TELLAVOPlatform>, uint>();
        }
        #endregion // Constructor(s)
    } // PerUserLeaderboardParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
