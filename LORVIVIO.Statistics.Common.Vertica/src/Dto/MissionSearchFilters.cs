using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto
{
    /// <summary>
    /// Filters for a user-created mission search; a null filter does not restrict the search.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MissionSearchFilters
    {
        #region Properties
        [DataMember]
        public MatchType? MatchType { get; set; }

        [DataMember]
        public FreemodeMissionCategory? MissionCategory { get; set; }

        /// <summary>
        /// True for published missions only, false for unpublished ones only.
        /// </summary>
        [DataMember]
        public bool? PublishedOnly { get; set; }
        #endregion // Properties
    } // MissionSearchFilters
} // LORVIVIO.Statistics.Common.Vertica.Dto namespace
