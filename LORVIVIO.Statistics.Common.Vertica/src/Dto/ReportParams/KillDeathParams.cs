using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the kills and deaths report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class KillDeathParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Whether kills or deaths are counted.
        /// </summary>
        [DataMember]
        public KillDeathMode KillsOrDeaths { get; set; }

        /// <summary>
        /// Match types to include; empty for all.
        /// </summary>
        [DataMember]
        public IList<MatchType> MatchTypeRestrictions { get; set; }

        /// <summary>
        /// Whether only freeroam counts.
        /// </summary>
        [DataMember]
        public bool FreeroamOnly { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public KillDeathParams()
        {
            MatchTypeRestrictions = new List<MatchType>();
        }
        #endregion // Constructor(s)
    } // KillDeathParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
