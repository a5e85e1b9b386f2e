using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the multiplayer betting reports.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MPBettingParams : HistoricalTelemetryParams
    {
        #region Properties
        /// <summary>
        /// Categories of the user-generated missions to include; empty for all.
        /// </summary>
        [DataMember]
        public IList<FreemodeMissionCategory> MissionCategories { get; set; }

        /// <summary>
        /// Earliest creation date of the missions to include.
        /// </summary>
        [DataMember]
        public DateTime? MissionCreatedStart { get; set; }

        /// <summary>
        /// Latest creation date of the missions to include.
        /// </summary>
        [DataMember]
        public DateTime? MissionCreatedEnd { get; set; }

        /// <summary>
        /// True for published missions only, false for unpublished ones only, null for both.
        /// </summary>
        [DataMember]
        public bool? MissionPublishedOnly { get; set; }

        /// <summary>
        /// Content ids of the matches to include; empty for all.
        /// </summary>
        [DataMember]
        public List<String> UGCIdentifiers { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public MPBettingParams()
        {
            MissionCategories = new List<FreemodeMissionCategory>();
            UGCIdentifiers = new List<String>();
        }
        #endregion // Constructor(s)
    } // MPBettingParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
