/*
 * Describes a build as a game asset: an optional game version, plus flags telling which kinds of
 * stats exist for it. Builds can be sorted by their identifier.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// DTO class for a level build
    /// </summary>
    [Serializable]
    [DataContract(Name = "Build")]
    [XmlRoot("Build")]
    public class BuildDto : GameAssetDtoBase, IComparable<BuildDto>
    {
        #region Properties

        /// <summary>
        /// Nullable, so a build may carry no game version.
        /// </summary>
        [DataMember]
        public Nullable<uint> GameVersion { get; set; }

        /// <summary>
        /// Each Has flag defaults to false until set.
        /// </summary>
        [DataMember]
        public bool HasAssetStats { get; set; }

        [DataMember]
        public bool HasProcessedStats { get; set; }

        [DataMember]
        public bool HasAutomatedEverythingStats { get; set; }

        [DataMember]
        public bool HasAutomatedMapOnlyStats { get; set; }

        [DataMember]
        public bool HasAutomatedNighttimeMapOnlyStats { get; set; }

        [DataMember]
        public bool HasMagDemoStats { get; set; }

        [DataMember]
        public bool HasMemShortfallStats { get; set; }

        [DataMember]
        public bool HasShapeTestStats { get; set; }
        #endregion

        #region Constructor(s)
        public BuildDto()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region IComparable<BuildDto> Implementation
        /// <summary>
        /// Allows creation and sorting of build objects based on the identifier order
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(BuildDto other)
        {
            // A null other sorts before this build.
            if (other == null)
            {
                return 1;
            }

            // Identifier is a string, so this uses string.CompareTo, which is culture-sensitive
            // and not numeric. For example, "10" sorts before "9". A null Identifier on this
            // instance throws NullReferenceException.
            return this.Identifier.CompareTo(other.Identifier);
        }
        #endregion
    } // Build
} // LORVIVIO.Statistics.Common.Dto.GameAssets
