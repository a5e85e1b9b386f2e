using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// The statistics of one entity placed in a map section, an interior or a room, as the
    /// client sends them to the server for one build.
    /// </summary>
    [DataContract]
    public class EntityStatBundle : DtoBase
    {
        #region Properties
        /// <summary>
        /// Identifier of the entity.
        /// </summary>
        [DataMember]
        public String EntityIdentifier { get; set; }

        /// <summary>
        /// Identifier of the archetype the entity places.
        /// </summary>
        [DataMember]
        public String ArchetypeIdentifier { get; set; }

        /// <summary>
        /// Type name of that archetype (DrawableArchetype, FragmentArchetype, InteriorArchetype
        /// or StatedAnimArchetype).
        /// </summary>
        [DataMember]
        public String ArchetypeType { get; set; }

        /// <summary>
        /// Identifier of the object the entity is placed in.
        /// </summary>
        [DataMember]
        public String ParentIdentifier { get; set; }

        /// <summary>
        /// Type of that object (MapSection, InteriorArchetype or Room).
        /// </summary>
        [DataMember]
        public String ParentType { get; set; }

        [DataMember]
        public Vector3f Position { get; set; }

        [DataMember]
        public BoundingBox3f BoundingBox { get; set; }

        [DataMember]
        public int PriorityLevel { get; set; }

        [DataMember]
        public bool IsLowPriority { get; set; }

        [DataMember]
        public bool IsReference { get; set; }

        [DataMember]
        public bool IsInteriorReference { get; set; }

        [DataMember]
        public LodLevel? LodLevel { get; set; }

        /// <summary>
        /// Identifier of the entity this entity is a lod child of; empty when it has no lod parent.
        /// </summary>
        [DataMember]
        public String LodParentEntityIdentifier { get; set; }

        [DataMember]
        public float? LodDistanceOverride { get; set; }

        [DataMember]
        public bool ForceBakeCollision { get; set; }
        #endregion // Properties
    } // EntityStatBundle
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
