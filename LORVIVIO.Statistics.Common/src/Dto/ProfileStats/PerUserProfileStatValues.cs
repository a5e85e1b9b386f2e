/*
 * Holds one user's profile stat values for reporting by fixing the per-user stat's data to a list
 * of name/value pairs.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;

namespace LORVIVIO.Statistics.Common.Dto.ProfileStats
{
    /// <summary>
    /// Profile stats for a given user.
    /// </summary>
    [Serializable]
    [DataContract(IsReference=true)]
    [ReportType]
    public class PerUserProfileStatValues : PerUserStat<List<ProfileStatValue>>
    {
        #region Constructor(s)
        /// <summary>
        /// Leaves Data null and every other member at its default, because the base parameterless
        /// constructor sets nothing.
        /// </summary>
        public PerUserProfileStatValues()
            : base()
        {
        }

        /// <summary>
        /// Starts Data as an empty list so values can be added at once, while AccountId stays zero.
        /// </summary>
        public PerUserProfileStatValues(String gamerHandle, LORVIVIO.TELLAVO.TELLAVOPlatform platform)
            : base(gamerHandle, platform, new List<ProfileStatValue>())
        {

        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Statistics.Common.Dto.ProfileStats namespace
