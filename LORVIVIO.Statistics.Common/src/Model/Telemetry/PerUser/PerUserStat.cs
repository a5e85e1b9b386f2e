using System;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.PerUser
{
    /// <summary>
    /// Generic stat for a user.
    /// </summary>
    [Serializable]
    [DataContract(IsReference=true)]
    public class PerUserStat<TStat>
        where TStat : new()
    {
        #region Properties
        /// <summary>
        /// Player name.
        /// </summary>
        [DataMember(Name = "gamerHandle")]
        public string GamerHandle { get; set; }

        /// <summary>
        /// Player account id.
        /// </summary>
        [DataMember(Name = "accountId")]
        public UInt32 AccountId { get; set; }

        /// <summary>
        /// At the moment the ID is used for ID register, friends report and blocked report.
        /// which the platform is not supplied at the moment.
        /// </summary>
        [DataMember(Name = "platform")]
        public TELLAVOPlatform Platform { get; set; }

        /// <summary>
        /// Generic payload; TStat must have a parameterless constructor so the account id overload
        /// can create an empty instance.
        /// </summary>
        [DataMember(Name="data")]
        public TStat Data { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialise a new instance of the PerUserStat class.
        /// </summary>
        public PerUserStat()
        {
        }

        /// <summary>
        /// Builds a stat keyed by account id with a fresh empty payload. GamerHandle stays null.
        /// </summary>
        public PerUserStat(UInt32 accountId, TELLAVOPlatform platform)
        {
            AccountId = accountId;
            Platform = platform;
            Data = new TStat();
        }

        /// <summary>
        /// Keyed by gamer handle instead; AccountId stays zero. The supplied data is stored as
        /// given and may be null.
        /// </summary>
        public PerUserStat(String gamerHandle, TELLAVOPlatform platform, TStat data)
        {
            GamerHandle = gamerHandle;
            Platform = platform;
            Data = data;
        }
        #endregion // Constructor(s)
    } // PerUserStat
} // LORVIVIO.Statistics.Common.Model.Telemetry.PerUser
