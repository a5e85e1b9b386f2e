using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// The stats of one entity in one build that a client asked for; each property is marked
    /// with the streamable stat it holds, so only the requested ones are filled in.
    /// </summary>
    [DataContract]
    public class EntityStatDto : DtoBase
    {
        #region Properties
        [DataMember]
        public String IdentifierString { get; set; }

        /// <summary>
        /// The identifier as a number (its text form is IdentifierString).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public uint Identifier
        {
            get { return uint.Parse(this.IdentifierString); }
            set { this.IdentifierString = value.ToString(); }
        }

        [DataMember]
        [StreamableStat(StreamableEntityStat.PositionString)]
        public Vector3f Position { get; set; }

        [DataMember]
        [StreamableStat(StreamableEntityStat.BoundingBoxString)]
        public BoundingBox3f BoundingBox { get; set; }

        [DataMember]
        [StreamableStat(StreamableEntityStat.PriorityLevelString)]
        public int PriorityLevel { get; set; }

        [DataMember]
        [StreamableStat(StreamableEntityStat.IsLowPriorityString)]
        public bool IsLowPriority { get; set; }

        [DataMember]
        [StreamableStat(StreamableEntityStat.IsReferenceString)]
        public bool IsReference { get; set; }

        [DataMember]
        [StreamableStat(StreamableEntityStat.IsInteriorReferenceString)]
        public bool IsInteriorReference { get; set; }

        [DataMember]
        [StreamableStat(StreamableEntityStat.LodLevelString)]
        public LodLevel LodLevel { get; set; }

        [DataMember]
        [StreamableStat(StreamableEntityStat.LodDistanceOverrideString)]
        public float? LodDistanceOverride { get; set; }

        /// <summary>
        /// The entity's lod parent, by name; null when it has none.
        /// </summary>
        [DataMember]
        [StreamableStat(StreamableEntityStat.LodParentString)]
        public BasicEntityStatDto LodParent { get; set; }

        [DataMember]
        [StreamableStat(StreamableEntityStat.ForceBakeCollisionString)]
        public bool ForceBakeCollision { get; set; }
        #endregion // Properties
    } // EntityStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
