using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the freemode matches report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FreemodeMatchParams : FreemodeTelemetryParams
    {
        #region Properties
        /// <summary>
        /// Most match variants listed per match type.
        /// </summary>
        [DataMember]
        public uint MaxVariants { get; set; }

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
        /// Creators of the missions to include; empty for all.
        /// </summary>
        [DataMember]
        public List<Tuple<String, TELLAVOPlatform>> MissionCreatorGamerHandlePlatformPairs { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public FreemodeMatchParams()
        {
            MissionCategories = new List<FreemodeMissionCategory>();
            MissionCreatorGamerHandlePlatformPairs = new List<Tuple<String, TELLAVOPlatform>>();
        }
        #endregion // Constructor(s)
    } // FreemodeMatchParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
