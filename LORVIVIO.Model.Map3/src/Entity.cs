/*
 * Models one placed map object whose stat properties are filled in two ways: from scene export
 * data through LoadStatsFromExportData, or from a database DTO through LoadStatsFromDatabase. Each
 * streamable setter calls SetStatLodaded, and the database path only fills stats not yet marked,
 * so the two sources can be mixed. The constructor registers the entity with its archetype's
 * Entities and its parent's ChildEntities. Stat requests go through ContainingSection to the map
 * hierarchy. LOD values feed the cascading LodDistance, and GetStreamingExtents builds its box
 * from that distance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Serialization;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using System.Reflection;
using LORVIVIO.Model.Asset;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A map instance that will either be an archetype or an instance
    /// </summary>
    public class Entity : StreamableAssetBase, IEntity
    {

        #region Properties

        /// <summary>
        /// A reference to the game archetype
        /// </summary>
        private IArchetype m_referencedArchetype;

        /// <summary>
        /// The parent of this archetype / entity.
        /// </summary>
        public IHasEntityChildren Parent { get; protected set; }

        /// <summary>
        /// A reference to the game archetype
        /// </summary>
        public IArchetype ReferencedArchetype
        {
            get { return m_referencedArchetype; }
            private set
            {
                // Unlike the streamable properties, this setter does not mark a stat loaded; it is
                // only assigned in the constructor.
                SetPropertyValue(ref m_referencedArchetype, value, "ReferencedArchetype");
            }
        }

        /// <summary>
        /// A reference to the section this instance sits inside
        /// </summary>
        public IMapSection ContainingSection
        {
            get
            {
                // An entity directly under a section returns that section. Under an interior
                // archetype it returns the interior's ParentSection, and under a room it returns
                // the room's archetype's ParentSection. Any other parent type throws, so
                // RequestStatistics also fails for such entities.
                if (Parent is IMapSection)
                {
                    return Parent as IMapSection;
                }
                else if (Parent is IInteriorArchetype)
                {
                    return (Parent as IInteriorArchetype).ParentSection;
                }
                else if (Parent is IRoom)
                {
                    return (Parent as IRoom).ParentArchetype.ParentSection;
                }
                else
                {
                    throw new NotSupportedException("Entity has an invalid parent type.  Unable to request stats for it.");
                }
            }
        }

        /// <summary>
        /// The global position for this map hierarchy object.
        /// </summary>
        [StreamableStat("E2B8ED54-911B-4B3B-87BF-32AD3F8F6986")]
        public Vector3f Position
        {
            get { return m_position; }
            private set
            {
                SetPropertyValue(ref m_position, value, "Position");
                // Marking the stat loaded here makes LoadStatsFromDatabase skip Position on later
                // requests, because it filters out loaded stats. The same pattern holds for every
                // setter that calls SetStatLodaded.
                SetStatLodaded(StreamableEntityStat.Position, true);
            }
        }
        private Vector3f m_position;

        /// <summary>
        /// The global rotation for this map hierarchy object.
        /// </summary>
        [StreamableStat("F6F019EF-8BDA-4E61-9D95-86A98FA94D7D")]
        public Quaternionf Rotation
        {
            get { return m_Rotation; }
            private set
            {
                SetPropertyValue(ref m_Rotation, value, "Rotation");
                SetStatLodaded(StreamableEntityStat.Rotation, true);
            }
        }
        private Quaternionf m_Rotation;

        /// <summary>
        /// The global transform for this map hierarchy object.
        /// </summary>
        [StreamableStat("CA3273D5-F839-44FC-8E1F-8D3F072DE684")]
        public Matrix34f Transform
        {
            get { return m_Transform; }
            private set
            {
                SetPropertyValue(ref m_Transform, value, "Transform");
                SetStatLodaded(StreamableEntityStat.Transform, true);
            }
        }
        private Matrix34f m_Transform;


        /// <summary>
        /// The world bounding box for this map hierarchy object.
        /// </summary>
        [StreamableStat("EA4CC668-84BE-44AC-A5B7-F6201A027A47")]
        public BoundingBox3f BoundingBox
        {
            get { return m_boundingBox; }
            private set
            {
                SetPropertyValue(ref m_boundingBox, value, "BoundingBox");
                SetStatLodaded(StreamableEntityStat.BoundingBox, true);
            }
        }
        private BoundingBox3f m_boundingBox;

        /// <summary>
        /// The instances priority level 
        /// </summary>
        [StreamableStat("C5932565-FFDE-4EDC-A937-DDB055C9EC66")]
        public int PriorityLevel
        {
            get { return m_priorityLevel; }
            private set
            {
                this.SetPropertyValue(ref this.m_priorityLevel, value, "PriorityLevel");
                SetStatLodaded(StreamableEntityStat.PriorityLevel, true);
            }
        }
        private int m_priorityLevel;

        /// <summary>
        /// Indicates whether this instance is flagged as low priority
        /// </summary>
        [StreamableStat("425DB729-7EB1-4AAA-BB0C-63A848E66455")]
        public bool IsLowPriority
        {
            get { return m_isLowPriority; }
            private set
            {
                this.SetPropertyValue(ref this.m_isLowPriority, value, "IsLowPriority");
                SetStatLodaded(StreamableEntityStat.IsLowPriority, true);
            }
        }
        private bool m_isLowPriority;

        /// <summary>
        /// Indicates whether this instance is a reference to another model that's in another map
        /// </summary>
        [StreamableStat("82AC2AFC-B606-49B6-8456-A569B2B47A97")]
        public bool IsReference
        {
            get { return m_isReference; }
            private set
            {
                this.SetPropertyValue(ref this.m_isReference, value, "IsReference");
                SetStatLodaded(StreamableEntityStat.IsReference, true);
            }
        }
        private bool m_isReference;

        /// <summary>
        /// Indicates whether this instance references an interior archetype
        /// </summary>
        [StreamableStat("8AB58E72-057E-4A98-AA8A-214B52323CC3")]
        public bool IsInteriorReference
        {
            get { return m_isInteriorReference; }
            private set
            {
                this.SetPropertyValue(ref this.m_isInteriorReference, value, "IsInteriorReference");
                SetStatLodaded(StreamableEntityStat.IsInteriorReference, true);
            }
        }
        private bool m_isInteriorReference;

        /// <summary>
        /// The lod level for this map object
        /// </summary>
        [StreamableStat("4EA713A8-A990-4768-BA85-B6EC0CFAEA91")]
        public LodLevel LodLevel
        {
            get { return m_lodLevel; }
            private set
            {
                SetPropertyValue(ref this.m_lodLevel, value, "LodLevel");
                SetStatLodaded(StreamableEntityStat.LodLevel, true);
            }
        }
        private LodLevel m_lodLevel;

        /// <summary>
        /// The computed lod distance for this instance using the following 
        /// cascading approach. If the lod parent has a lod distance for children
        /// return that. If the override distance is stipulated return it.
        /// Otherwise return the lod distance from the referenced archetype.
        /// </summary>
        public float LodDistance
        {
            get
            {
                // Example: the LOD parent has LodDistanceForChildren 150 and this entity has an
                // override of 80, so the result is 150. With no parent value the result is 80.
                // With neither value and no archetype it is 0.
                if (LodParent != null && LodParent.LodDistanceForChildren != null)
                {
                    return LodParent.LodDistanceForChildren.Value;
                }
                else if (LodDistanceOverride != null)
                {
                    return LodDistanceOverride.Value;
                }
                else if (ReferencedArchetype == null)
                {
                    return 0.0f;
                }
                else
                {
                    return (ReferencedArchetype as IMapArchetype).LodDistance;
                }
            }
        }

        /// <summary>
        /// The override lod distance for this instance. Will be null if there is no
        /// override.
        /// </summary>
        [StreamableStat("C0248540-B5B6-4494-98E3-C9F8C955315E")]
        public float? LodDistanceOverride
        {
            get { return m_lodDistanceOverride; }
            private set
            {
                // The computed LodDistance depends on this value, so its name is passed along with
                // the property's own name.
                this.SetPropertyValue(ref this.m_lodDistanceOverride, value, "LodDistanceOverride", "LodDistance");
                SetStatLodaded(StreamableEntityStat.LodDistanceOverride, true);
            }
        }
        private float? m_lodDistanceOverride;

        /// <summary>
        /// The lod distance for all children of this instance. Will be null if no
        /// lod distance for children.
        /// </summary>
        [StreamableStat("53CE9A5B-29BD-4CB1-A7E3-12E315C73A4D")]
        public float? LodDistanceForChildren
        {
            get { return m_lodDistanceForChildren; }
            private set
            {
                // This value is read by the LodDistance getter of entities whose LodParent is this
                // entity, not by this entity's own LodDistance.
                this.SetPropertyValue(ref this.m_lodDistanceForChildren, value, "LodDistanceForChildren", "LodDistance");
                SetStatLodaded(StreamableEntityStat.LodDistanceForChildren, true);
            }
        }
        private float? m_lodDistanceForChildren;

        /// <summary>
        /// Reference to the parent LOD entity if one exists
        /// </summary>
        [StreamableStat("76D1874F-DE50-4779-AC27-58505C2F1782")]
        public IEntity LodParent
        {
            get { return m_lodParent; }
            // Unlike most stat properties this setter is public, so outside code can also assign
            // the LOD parent and mark it loaded.
            set
            {
                SetPropertyValue(ref this.m_lodParent, value, "LodParent");
                SetStatLodaded(StreamableEntityStat.LodParent, true);
            }
        }
        private IEntity m_lodParent;

        /// <summary>
        /// Return a list of all entities that descend from this instance
        /// </summary>
        public ICollection<IEntity> LodChildren
        {
            // LodChildren is not a streamable stat and is never marked loaded. It starts as an
            // empty collection, and nothing here adds to it.
            get { return m_lodChildren; }
            private set
            {
                SetPropertyValue(ref this.m_lodChildren, value, "LodChildren");
            }
        }
        private ICollection<IEntity> m_lodChildren;

        /// <summary>
        /// Indicates whether this instance should have collision baked for it
        /// </summary>
        [StreamableStat("08D5CF23-D8CD-4F5E-95EA-27BAD19A8CBA")]
        public bool ForceBakeCollision
        {
            get { return m_forceBakeCollision; }
            private set
            {
                this.SetPropertyValue(ref this.m_forceBakeCollision, value, "ForceBakeCollision");
                SetStatLodaded(StreamableEntityStat.ForceBakeCollision, true);
            }
        }
        private bool m_forceBakeCollision;

        /// <summary>
        /// The spawn points linked to this entity
        /// </summary>
        [StreamableStat("87495084-86CB-4772-BF2E-0AA50BA8F76F")]
        public ICollection<ISpawnPoint> SpawnPoints
        {
            get { return m_spawnPoints; }
            protected set
            {
                this.SetPropertyValue(ref this.m_spawnPoints, value, "SpawnPoints");
                SetStatLodaded(StreamableEntityStat.SpawnPoints, true);
            }
        }
        private ICollection<ISpawnPoint> m_spawnPoints;
        #endregion // Properties

        /// <summary>
        /// The guid for this target
        /// </summary>
        [StreamableStat("6D4B17FA-50D7-404E-8031-8E4D3EAC39A7")]
        public Guid AttributeGuid
        {
            get { return this.m_attributeGuid; }
            private set
            {
                this.SetPropertyValue(ref this.m_attributeGuid, value, "AttributeGuid");
                SetStatLodaded(StreamableEntityStat.AttributeGuid, true);
            }
        }
        private Guid m_attributeGuid;

        /// <summary>
        /// Indicates whether this instance has scale applied to it
        /// </summary>
        [StreamableStat("C120EEDF-7949-4AA5-85AF-E624B643E371")]
        public bool HasScaling
        {
            get { return m_hasScaling; }
            private set
            {
                this.SetPropertyValue(ref this.m_hasScaling, value, "HasScaling");
                SetStatLodaded(StreamableEntityStat.HasScaling, true);
            }
        }
        private bool m_hasScaling;
        #region SLOD

        /// <summary>
        /// Matches the property name on the EntityStatDto class
        /// </summary>
        [StreamableStat("5C981295-88DE-4D8A-958E-155F55F5459E")]
        public bool HasSLOD2Link
        {
            get { return m_hasSLOD2Link; }
            set
            {
                this.SetPropertyValue(ref m_hasSLOD2Link, value, "HasSLOD2Link");
                this.SetStatLodaded(StreamableEntityStat.HasSLOD2Link, true);
            }
        }
        private bool m_hasSLOD2Link;

        #endregion // SLOD

        #region Rage Lighting

        /// <summary>
        /// The number of rage light instances for this map object
        /// </summary>
        [StreamableStat("14FEF05A-E800-4DF2-B349-79B559FA3ABE")]
        public int RageLightInstanceCount
        {
            get
            {
                return this._rageLightInstanceCount;
            }
            set
            {
                this.SetPropertyValue(ref this._rageLightInstanceCount, value, "RageLightInstanceCount");
                SetStatLodaded(StreamableEntityStat.RageLightInstanceCount, true);
            }
        }
        private int _rageLightInstanceCount;

        #endregion // Rage Lighting

        #region Constructor
        public Entity(String name, IArchetype archetype, IHasEntityChildren parent)
            : base(name)
        {
            // The archetype is stored before the entity is added to its Entities collection. A
            // null archetype is allowed and simply skips that registration.
            this.ReferencedArchetype = archetype;
            if (archetype != null)
                this.ReferencedArchetype.Entities.Add(this);

            // Parent must not be null, since its ChildEntities collection is dereferenced and
            // locked right after. The lock serialises entities being added to the same parent from
            // several threads.
            this.Parent = parent;
            lock (this.Parent.ChildEntities)
                this.Parent.ChildEntities.Add(this);

            this.LodChildren = new Collection<IEntity>();
        }
        #endregion // Constructor

        #region Methods

        public override void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            // The request travels through ContainingSection, which can throw for unsupported
            // parents. RequestStatisticsForEntity then wraps this entity in a one-element array
            // for the streaming coordinator's LoadStats.
            this.ContainingSection.MapHierarchy.RequestStatisticsForEntity(this, statsToLoad, async);
        }

        public void LoadStatsFromExportData(TargetObjectDef sceneObject)
        {
            // Transform, Position and Rotation all come from the same node matrix: the translation
            // part for position and the quaternion built from the matrix for rotation.
            this.Transform = sceneObject.NodeTransform;
            this.Position = sceneObject.NodeTransform.Translation;
            this.Rotation = new Quaternionf(sceneObject.NodeTransform);

            this.BoundingBox = sceneObject.WorldBoundingBox;
            this.AttributeGuid = sceneObject.AttributeGuid;
            // Any axis not exactly 1.0 sets the flag. For a scale of (1, 1, 2), X and Y match and
            // Z differs, so HasScaling becomes true. A null scale or (1, 1, 1) never calls the
            // setter, so the flag keeps its previous value and is not marked loaded.
            if (sceneObject.ObjectScale != null)
            {
                if (sceneObject.ObjectScale.X != 1.0f)
                {
                    this.HasScaling = true;
                }
                else if (sceneObject.ObjectScale.Y != 1.0f)
                {
                    this.HasScaling = true;
                }
                else if (sceneObject.ObjectScale.Z != 1.0f)
                {
                    this.HasScaling = true;
                }
            }

            // Only direct children are checked. Each light instance increments the count through
            // the setter, starting from whatever value the property already holds.
            foreach (TargetObjectDef child in sceneObject.Children)
            {
                if (child.IsLightInstance())
                {
                    this.RageLightInstanceCount++;
                }
            }
            
            // A present priority attribute is cast straight to int; an absent one gives level 0.
            if (sceneObject.Attributes.ContainsKey(AttrNames.OBJ_PRIORITY))
            {
                this.PriorityLevel = (int)sceneObject.Attributes[AttrNames.OBJ_PRIORITY];
            }
            else
            {
                this.PriorityLevel = 0;
            }

            // The attribute default is used when the low-priority attribute is missing.
            this.IsLowPriority =
                sceneObject.GetAttribute<bool>(AttrNames.OBJ_LOW_PRIORITY,
                AttrDefaults.OBJ_LOW_PRIORITY);

            // The instance counts as a reference if it matches any one of the four reference
            // kinds.
            this.IsReference =
                sceneObject.IsXRef() || sceneObject.IsRefInternalObject() ||
                sceneObject.IsRefObject() || sceneObject.IsInternalRef();

            // This tests the concrete InteriorArchetype class, not the IInteriorArchetype
            // interface.
            this.IsInteriorReference = this.ReferencedArchetype is InteriorArchetype;

            this.LodLevel = ConvertLodLevel(sceneObject.LODLevel);

            // Export data does not resolve a LOD parent here. Assigning null still marks the stat
            // loaded, so the database path will not fill it later.
            this.LodParent = null;

            // The override is set only when the instance LOD distance attribute exists; otherwise
            // it is set to null, so LodDistance falls through to the archetype.
            if (sceneObject.Attributes.ContainsKey(AttrNames.OBJ_INSTANCE_LOD_DISTANCE))
            {
                this.LodDistanceOverride = sceneObject.GetLODDistance();
            }
            else
            {
                this.LodDistanceOverride = null;
            }

            // The key is checked first, so the default passed to GetAttribute only applies if the
            // stored value cannot be read as a float.
            if (sceneObject.Attributes.ContainsKey(AttrNames.OBJ_CHILD_LOD_DISTANCE))
            {
                this.LodDistanceForChildren =
                    sceneObject.GetAttribute<float>(AttrNames.OBJ_CHILD_LOD_DISTANCE,
                    AttrDefaults.OBJ_CHILD_LOD_DISTANCE);
            }
            else
            {
                this.LodDistanceForChildren = null;
            }

            this.ForceBakeCollision = sceneObject.HasForceBakeCollisionFlag();
            // Spawn points are rebuilt from the scene children on every call, replacing any
            // earlier collection.
            this.SpawnPoints = this.RetrieveChildSpawnPoints(sceneObject);
        }

        private ICollection<ISpawnPoint> RetrieveChildSpawnPoints(TargetObjectDef sceneObject)
        {
            // Only direct children that are 2dfx spawn points are wrapped, each with a null second
            // argument. No matches gives an empty list, not null.
            IList<ISpawnPoint> spawnPoints = new List<ISpawnPoint>();
            var spawnPointDefs = from item in sceneObject.Children where item.Is2dfxSpawnPoint() select item;
            foreach (TargetObjectDef spawnPointDef in spawnPointDefs)
            {
                spawnPoints.Add(new SpawnPoint(spawnPointDef, null));
            }
            return spawnPoints;
        }

        public void LoadStatsFromDatabase(EntityStatDto dto, IList<StreamableStat> requestedStats)
        {
            // Both lookups map each StreamableStat to the property carrying that stat attribute,
            // one for this model type and one for the DTO type.
            IDictionary<StreamableStat, PropertyInfo> modelDict = StreamableStatUtils.GetPropertyInfoLookup(this.GetType());
            IDictionary<StreamableStat, PropertyInfo> dtoDict = StreamableStatUtils.GetPropertyInfoLookup(dto.GetType());

            // Stats already marked loaded are skipped, so values taken from export data are never
            // overwritten by database values.
            foreach (StreamableStat stat in requestedStats.Where(item => !this.IsStatLoaded(item)))
            {
                // A stat must be marked up on both the DTO and the model. Otherwise an error is
                // logged and that stat is left unloaded.
                if (dtoDict.ContainsKey(stat) && modelDict.ContainsKey(stat))
                {
                    // Stats flagged for processing cannot be copied directly. For example,
                    // LodParent arrives as a DTO object whose name must be matched to an entity.
                    if (stat.DtoToModelRequiresProcessing)
                    {
                        this.ProcessComplexEntityStat(dto, stat);
                    }
                    else
                    {
                        // The value is assigned through the model property's setter, so the stat
                        // gets marked loaded as a side effect.
                        object value = dtoDict[stat].GetValue(dto, null);
                        modelDict[stat].SetValue(this, value, null);
                    }
                }
                else
                {
                    Log.Log__Error(String.Format("One of the EntityStat dto class or the model class doesn't have the '{0}' stat marked up.", stat));
                }
            }
        }

        /// <summary>
        /// Returns the bounding box to use when deciding whether this instance is within or
        /// out of range when dealing with streaming zones.
        /// </summary>
        /// <returns></returns>
        public BoundingBox3f GetStreamingExtents()
        {
            // The result is a cube extending LodDistance in each axis. It is centred on the LOD
            // parent's position if there is one, otherwise on this entity's position. For Position
            // (10, 0, 5) and LodDistance 100, the corners are (-90, -100, -95) and (110, 100,
            // 105).
            BoundingBox3f box = new BoundingBox3f();
            Vector3f lod = new Vector3f((float)(this.LodDistance), (float)(this.LodDistance), (float)(this.LodDistance));

            // Even when centred on the parent, the half-size comes from this entity's own
            // LodDistance.
            if (this.LodParent != null)
            {
                box.Expand(this.LodParent.Position + lod);
                box.Expand(this.LodParent.Position - lod);
            }
            else
            {
                box.Expand(this.Position + lod);
                box.Expand(this.Position - lod);
            }

            return box;
        }

        /// <summary>
        /// Converts a lod level defined using LORVIVIO.SceneXml lod level class to an LORVIVIO.Model.Common.Map
        /// lod level.
        /// </summary>
        /// <param name="level">Lod level enum value to convert.</param>
        /// <returns>Lod level enum value that matches the incoming scene xml lod level</returns>
        private LodLevel ConvertLodLevel(LORVIVIO.SceneXml.ObjectDef.LodLevel level)
        {
            // Any scene lod level without a matching case maps to Unknown.
            switch (level)
            {
                case ObjectDef.LodLevel.HD:
                    return LodLevel.HD;
                case ObjectDef.LodLevel.ORPHANHD:
                    return LodLevel.OrphanHD;
                case ObjectDef.LodLevel.LOD:
                    return LodLevel.LOD;
                case ObjectDef.LodLevel.SLOD1:
                    return LodLevel.SLOD1;
                case ObjectDef.LodLevel.SLOD2:
                    return LodLevel.SLOD2;
                case ObjectDef.LodLevel.SLOD3:
                    return LodLevel.SLOD3;
                case ObjectDef.LodLevel.SLOD4:
                    return LodLevel.SLOD4;
                default:
                    return LodLevel.Unknown;
            }
        }
        #endregion

        private void ProcessComplexEntityStat(EntityStatDto dto, Guid stat)
        {
            // LodParent is the only stat handled here; any other stat flagged for processing is
            // left unloaded.
            if (stat == StreamableEntityStat.LodParent)
            {
                if (dto.LodParent != null)
                {
                    // The LOD parent is looked up only among siblings under the same Parent, by
                    // exact name match, taking the first hit. If no sibling matches, a warning is
                    // logged and LodParent stays unloaded, so a later request tries again.
                    IEntity entity = this.Parent.ChildEntities.FirstOrDefault(item => item.Name == dto.LodParent.Name);
                    if (entity != null)
                    {
                        this.LodParent = entity;
                    }
                    else
                    {
                        Log.Log__Warning("Unable to resolve the lod parent entity for entity '{0}' and parent '{1}'.", this.Name, dto.LodParent.Name);
                    }
                }
                else
                {
                    // A null DTO parent clears LodParent and marks the stat loaded.
                    this.LodParent = null;
                }
            }
        }

        public override string ToString()
        {
            // The output shows the name in brackets followed directly by the Hash value.
            return String.Format("Entity: [{0}]{1}", this.Name, Hash);
        }
    } // Entity
}
