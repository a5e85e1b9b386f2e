using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the reports that look at chosen players: the gamer handles with their platforms and an optional date range.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PerUserParams
    {
        #region Properties
        /// <summary>
        /// Gamer handles with the platform each is on; empty for all players.
        /// </summary>
        [DataMember]
        public List<Tuple<String, TELLAVOPlatform>> GamerHandlePlatformPairs { get; set; }

        /// <summary>
        /// Start of the date range; null leaves it open.
        /// </summary>
        [DataMember]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// End of the date range; null leaves it open.
        /// </summary>
        [DataMember]
        public DateTime? EndDate { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public PerUserParams()
        {
            GamerHandlePlatformPairs = new List<Tuple<String, TELLAVOPlatform>>();
        }
        #endregion // Constructor(s)
    } // PerUserParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
