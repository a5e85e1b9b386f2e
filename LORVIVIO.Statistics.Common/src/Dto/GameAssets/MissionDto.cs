using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{

    /// <summary>
    /// A DTO object that represents a Mission.
    /// </summary>
    [XmlRoot("Mission")]
    [Serializable]
    [DataContract(Name = "Mission")]
    public class MissionDto : GameAssetDtoBase, IComparable<MissionDto>
    {
        #region Properties
        
        /// <summary>
        /// Gets or sets the description for the mission.
        /// </summary>
        [DataMember]
        public String Description { get; set; }

        /// <summary>
        /// Gets or sets the scriptname for this mission.
        /// </summary>
        [DataMember]
        public String ScriptName { get; set; }

        /// <summary>
        /// Gets or sets the variant index for this mission.
        /// </summary>
        [DataMember]
        public UInt32 Variant { get; set; }

        /// <summary>
        /// Gets or sets the mission id for this mission.
        /// </summary>
        [DataMember]
        public String MissionId { get; set; }

        /// <summary>
        /// Gets or sets the bugstar id for this mission.
        /// </summary>
        [DataMember]
        public Int64 BugstarId { get; set; }

        /// <summary>
        /// Gets or sets the expected number of attempts for this mission.
        /// </summary>
        [DataMember]
        public UInt32 ProjectedAttempts { get; set; }

        /// <summary>
        /// Gets or sets the min expected number of attempts for this mission.
        /// </summary>
        [DataMember]
        public UInt32 ProjectedAttemptsMin { get; set; }

        /// <summary>
        /// Gets or sets the max expected number of attempts for this mission.
        /// </summary>
        [DataMember]
        public UInt32 ProjectedAttemptsMax { get; set; }

        [DataMember]
        public String AltIdentifier { get; set; }
        
        [DataMember]
        public GameTypeDto GameType { get; set; }

        #endregion

        /// <summary>
        /// Orders missions by MissionId with null ids sorted first. If both ids are null, the
        /// missions are treated as equal.
        /// </summary>
        public int CompareTo(MissionDto other)
        {
            if (other != null && this.MissionId == null && other.MissionId == null)
            {
                return 0;
            }

            if (other == null || other.MissionId == null)
            {
                return 1;
            }

            if (this.MissionId == null)
            {
                return -1;
            }

            // String.CompareTo uses culture-sensitive comparison, so the ordering can vary with
            // the current culture.
            return this.MissionId.CompareTo(other.MissionId);
        }
    }
} 
