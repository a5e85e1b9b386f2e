using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the user-generated mission content reports.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MissionContentParams
    {
        #region Properties
        /// <summary>
        /// Whether only the latest version of each mission counts.
        /// </summary>
        [DataMember]
        public bool? LatestVersionsOnly { get; set; }

        /// <summary>
        /// Creators of the missions to include; empty for all.
        /// </summary>
        [DataMember]
        public List<Tuple<String, TELLAVOPlatform>> MissionCreatorGamerHandlePlatformPairs { get; set; }

        /// <summary>
        /// Names of the radio stations, by hash.
        /// </summary>
        [DataMember]
        public Dictionary<uint, String> RadioStationLookup { get; set; }

        /// <summary>
        /// Whether deleted missions count too.
        /// </summary>
        [DataMember]
        public bool? IncludeDeleted { get; set; }

        /// <summary>
        /// Categories of the missions to include; empty for all.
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
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public MissionContentParams()
        {
            MissionCreatorGamerHandlePlatformPairs = new List<Tuple<String, TELLAVOPlatform>>();
            RadioStationLookup = new Dictionary<uint, String>();
            MissionCategories = new List<FreemodeMissionCategory>();
        }
        #endregion // Constructor(s)
    } // MissionContentParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
