using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto
{
    /// <summary>
    /// The statistics that exist for one build of the game.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BuildFeatures
    {
        #region Properties
        /// <summary>
        /// Version number of the build.
        /// </summary>
        [DataMember]
        public uint BuildVersion { get; set; }

        /// <summary>
        /// Whether the build has stats from the automated map-only test.
        /// </summary>
        [DataMember]
        public bool HasMapOnlyStats { get; set; }

        /// <summary>
        /// Whether the build has stats from the automated everything test.
        /// </summary>
        [DataMember]
        public bool HasEverythingStats { get; set; }

        /// <summary>
        /// Whether the build has stats from the automated night time map-only test.
        /// </summary>
        [DataMember]
        public bool HasNightTimeMapOnlyStats { get; set; }

        /// <summary>
        /// Whether the build has memory shortfall stats.
        /// </summary>
        [DataMember]
        public bool HasMemShortfallStats { get; set; }

        /// <summary>
        /// Whether the build has physics shape cost heatmap stats.
        /// </summary>
        [DataMember]
        public bool HasPhysicsShapeCostStats { get; set; }
        #endregion // Properties
    } // BuildFeatures
} // LORVIVIO.Statistics.Common.Vertica.Dto namespace
