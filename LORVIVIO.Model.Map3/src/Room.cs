/*
 * Models an interior room whose statistics load lazily from one of two sources.
 * LoadStatsFromExportData builds entities from scene data and totals their archetypes' figures,
 * while LoadStatsFromDatabase copies only the requested, still-unloaded figures out of a
 * RoomStatDto. Each stat property has a private setter that raises the change through
 * SetPropertyValue and then marks its stat loaded through SetStatLodaded, so assigning the
 * property is the only step needed to record that a stat is available. RequestStatistics loads
 * nothing itself; it forwards to the map hierarchy reached through ParentArchetype.ParentSection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A room of an interior archetype, holding the entities placed in it.
    /// </summary>
    public class Room : StreamableAssetBase, IRoom
    {
        #region Properties
        /// <summary>
        /// The interior this room belongs to.
        /// </summary>
        [Browsable(false)]
        public IInteriorArchetype ParentArchetype { get; private set; }

        /// <summary>
        /// Entities placed in the room.
        /// </summary>
        [Browsable(false)]
        [StreamableStat(StreamableRoomStat.EntitiesString)]
        public ObservableCollection<IEntity> ChildEntities
        {
            get { return m_childEntities; }
            private set
            {
                SetPropertyValue(ref m_childEntities, value, StandardPropertyNames.ChildEntities);
                // The stat is marked loaded on every assignment, so a freshly assigned empty
                // collection already counts as loaded before any entity is added.
                SetStatLodaded(StreamableRoomStat.Entities, true);
            }
        }
        private ObservableCollection<IEntity> m_childEntities;

        /// <summary>
        /// Bounding box of the room and the entities in it.
        /// </summary>
        [StreamableStat(StreamableRoomStat.BoundingBoxString)]
        public BoundingBox3f BoundingBox
        {
            get { return m_boundingBox; }
            private set
            {
                SetPropertyValue(ref m_boundingBox, value, "BoundingBox");
                SetStatLodaded(StreamableRoomStat.BoundingBox, true);
            }
        }
        private BoundingBox3f m_boundingBox;

        /// <summary>
        /// Shaders the room's entities use.
        /// </summary>
        [StreamableStat(StreamableRoomStat.ShadersString)]
        public IShader[] Shaders
        {
            get { return m_shaders; }
            private set
            {
                // Only assigning a new array raises a change; altering an element in place neither
                // notifies nor touches the loaded flag.
                SetPropertyValue(ref m_shaders, value, "Shaders");
                SetStatLodaded(StreamableRoomStat.Shaders, true);
            }
        }
        private IShader[] m_shaders;

        /// <summary>
        /// Size of the room's geometry.
        /// </summary>
        [StreamableStat(StreamableRoomStat.ExportGeometrySizeString)]
        public uint ExportGeometrySize
        {
            get { return m_exportGeometrySize; }
            private set
            {
                SetPropertyValue(ref m_exportGeometrySize, value, "ExportGeometrySize");
                SetStatLodaded(StreamableRoomStat.ExportGeometrySize, true);
            }
        }
        private uint m_exportGeometrySize;

        /// <summary>
        /// Sizes of the texture dictionaries the room's entities export, by name.
        /// </summary>
        [StreamableStat(StreamableRoomStat.TxdExportSizesString)]
        public IDictionary<String, uint> TxdExportSizes
        {
            get { return m_txdExportSizes; }
            private set
            {
                SetPropertyValue(ref m_txdExportSizes, value, "TxdExportSizes");
                SetStatLodaded(StreamableRoomStat.TxdExportSizes, true);
            }
        }
        private IDictionary<String, uint> m_txdExportSizes;

        /// <summary>
        /// Count of polygons in the room.
        /// </summary>
        [StreamableStat(StreamableRoomStat.PolygonCountString)]
        public uint PolygonCount
        {
            get { return m_polygonCount; }
            private set
            {
                SetPropertyValue(ref m_polygonCount, value, "PolygonCount");
                SetStatLodaded(StreamableRoomStat.PolygonCount, true);
            }
        }
        private uint m_polygonCount;

        /// <summary>
        /// Count of collision polygons in the room.
        /// </summary>
        [StreamableStat(StreamableRoomStat.CollisionPolygonCountString)]
        public uint CollisionPolygonCount
        {
            get { return m_collisionPolygonCount; }
            private set
            {
                SetPropertyValue(ref m_collisionPolygonCount, value, "CollisionPolygonCount");
                SetStatLodaded(StreamableRoomStat.CollisionPolygonCount, true);
            }
        }
        private uint m_collisionPolygonCount;

        /// <summary>
        /// Count of collision polygons in the room per collision type.
        /// </summary>
        [StreamableStat(StreamableRoomStat.CollisionTypePolygonCountsString)]
        public IDictionary<CollisionType, uint> CollisionTypePolygonCounts
        {
            get { return m_collisionTypePolygonCounts; }
            private set
            {
                SetPropertyValue(ref m_collisionTypePolygonCounts, value, "CollisionTypePolygonCounts");
                SetStatLodaded(StreamableRoomStat.CollisionTypePolygonCounts, true);
            }
        }
        private IDictionary<CollisionType, uint> m_collisionTypePolygonCounts;
        #endregion // Properties

        #region Constructor(s)
        public Room(String name, IInteriorArchetype parent)
            : base(name)
        {
            // RequestStatistics and ProcessEntityStats both walk
            // ParentArchetype.ParentSection.MapHierarchy, so this parent must be set for either of
            // them to work.
            this.ParentArchetype = parent;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Hands the request to the hierarchy the room's interior belongs to.
        /// </summary>
        public override void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            // Whether loading happens now or later is left to the hierarchy; async is passed
            // through unchanged.
            this.ParentArchetype.ParentSection.MapHierarchy.RequestStatisticsForRoom(this, statsToLoad, async);
        }

        /// <summary>
        /// Creates the room's entities from its scene object and totals the stats of the
        /// archetypes they reference.
        /// </summary>
        public void LoadStatsFromExportData(TargetObjectDef sceneObject, Scene scene)
        {
            // Replacing the collection first discards earlier entities, so calling this again
            // rebuilds the room rather than appending; the loops below rely on ProcessEntity,
            // which is handed the room, to fill it.
            this.ChildEntities = new ObservableCollection<IEntity>();
            foreach (TargetObjectDef child in sceneObject.Children)
            {
                // Only children that are objects and carry neither DontExport nor DontExportIPL
                // become entities.
                if (child.IsObject() && !child.DontExport() && !child.DontExportIPL())
                {
                    Util.Creation.ProcessEntity(this, child);
                }
            }

            // The box starts from the scene object's world box when there is one, then grows to
            // take in every entity's box.
            BoundingBox3f box = new BoundingBox3f();
            if (sceneObject.WorldBoundingBox != null)
            {
                box.Expand(sceneObject.WorldBoundingBox);
            }
            foreach (IEntity entity in this.ChildEntities)
            {
                box.Expand(entity.BoundingBox);
            }
            this.BoundingBox = box;

            List<IShader> shaders = new List<IShader>();
            uint polygonCount = 0;
            uint collisionPolygonCount = 0;
            uint geometrySize = 0;
            IDictionary<CollisionType, uint> collisionCounts = new Dictionary<CollisionType, uint>();
            IDictionary<String, uint> txdSizes = new Dictionary<String, uint>();
            // Entities whose archetype isn't an IMapArchetype still widen the bounding box but add
            // nothing to the totals below.
            foreach (IEntity entity in this.ChildEntities.Where(item => item.ReferencedArchetype is IMapArchetype))
            {
                IMapArchetype archetype = (IMapArchetype)entity.ReferencedArchetype;
                if (archetype.Shaders != null)
                {
                    shaders.AddRange(archetype.Shaders);
                }
                // These uint sums wrap silently if they exceed the type's range, since the code
                // runs unchecked.
                polygonCount += archetype.PolygonCount;
                collisionPolygonCount += archetype.CollisionPolygonCount;
                geometrySize += archetype.ExportGeometrySize;
                if (archetype.CollisionTypePolygonCounts != null)
                {
                    foreach (KeyValuePair<CollisionType, uint> kvp in archetype.CollisionTypePolygonCounts)
                    {
                        uint count;
                        // TryGetValue leaves count at 0 for a key not seen yet, so archetypes with
                        // 10 and 5 polygons of one collision type give 15 for that type.
                        collisionCounts.TryGetValue(kvp.Key, out count);
                        collisionCounts[kvp.Key] = count + kvp.Value;
                    }
                }
                // Reference entities add no texture sizes, and the first size seen for a name is
                // kept, so two archetypes listing the same name with 100 and 120 keep 100.
                if (!entity.IsReference && archetype.TxdExportSizes != null)
                {
                    foreach (KeyValuePair<String, uint> kvp in archetype.TxdExportSizes)
                    {
                        if (!txdSizes.ContainsKey(kvp.Key))
                        {
                            txdSizes.Add(kvp);
                        }
                    }
                }
            }

            // Distinct removes shaders shared between archetypes, using whatever equality IShader
            // provides.
            this.Shaders = shaders.Distinct().ToArray();
            // These stats are assigned only after every total is complete, so none of them is
            // marked loaded while still partial.
            this.PolygonCount = polygonCount;
            this.CollisionPolygonCount = collisionPolygonCount;
            this.ExportGeometrySize = geometrySize;
            this.CollisionTypePolygonCounts = collisionCounts;
            this.TxdExportSizes = txdSizes;
        }

        /// <summary>
        /// Sets the requested stats from the room's statistics record.
        /// </summary>
        public void LoadStatsFromDatabase(RoomStatDto dto, IList<StreamableStat> requestedStats)
        {
            // Each lookup maps a stat to the property carrying its [StreamableStat] attribute, one
            // on this model type and one on the DTO type.
            IDictionary<StreamableStat, PropertyInfo> modelDict = StreamableStatUtils.GetPropertyInfoLookup(this.GetType());
            IDictionary<StreamableStat, PropertyInfo> dtoDict = StreamableStatUtils.GetPropertyInfoLookup(dto.GetType());

            // The filter runs lazily as the loop advances, so stats already loaded, including ones
            // set by the export path, are skipped, and a stat listed twice is set only once.
            foreach (StreamableStat stat in requestedStats.Where(item => !this.IsStatLoaded(item)))
            {
                // A stat marked up on only one of the two types is logged and left unloaded, so a
                // later request will try it again.
                if (!dtoDict.ContainsKey(stat) || !modelDict.ContainsKey(stat))
                {
                    Log.Log__Error(String.Format("One of the RoomStat dto class or the model class doesn't have the '{0}' stat marked up.", stat));
                }
                else if (stat == StreamableRoomStat.Shaders)
                {
                    // Shaders, texture sizes, collision breakdowns and entities need converting
                    // rather than a straight copy.
                    this.Shaders = dto.ShaderStats.Select(item => CreateShader(item)).ToArray();
                }
                else if (stat == StreamableRoomStat.TxdExportSizes)
                {
                    // ToDictionary throws on a repeated name, whereas the export path keeps the
                    // first size for a name.
                    this.TxdExportSizes = dto.TxdExportSizes.ToDictionary(item => item.Name, item => item.Size);
                }
                else if (stat == StreamableRoomStat.CollisionTypePolygonCounts)
                {
                    // Each entry's CollisionFlags value is cast to CollisionType and used as the
                    // key, so two entries with the same flags make ToDictionary throw.
                    this.CollisionTypePolygonCounts = dto.CollisionPolygonCountBreakdown.ToDictionary(
                        item => (CollisionType)item.CollisionFlags, item => item.PolygonCount);
                }
                else if (stat == StreamableRoomStat.Entities)
                {
                    this.ProcessEntityStats(dto.Entities);
                }
                else
                {
                    // Every other stat is copied by reflection, so the DTO property's value must
                    // be assignable to the model property's type or SetValue throws.
                    object value = dtoDict[stat].GetValue(dto, null);
                    modelDict[stat].SetValue(this, value, null);
                }
            }
        }
        #endregion // Methods

        #region Private Methods
        private static IShader CreateShader(ShaderStatDto dto)
        {
            // Textures are added one by one to the new shader's Textures collection, each built
            // from its DTO.
            Shader shader = new Shader(dto.Name);
            foreach (TextureStatDto textureDto in dto.TextureStats)
            {
                shader.Textures.Add(new Texture(textureDto));
            }
            return shader;
        }

        private void ProcessEntityStats(List<BasicEntityStatDto> entityDtos)
        {
            // As in the export path, the collection is replaced first, which marks Entities loaded
            // before any entity exists.
            this.ChildEntities = new ObservableCollection<IEntity>();
            IMapHierarchy hierarchy = this.ParentArchetype.ParentSection.MapHierarchy;
            // The lookup stays locked for the whole loop, so other code locking the same
            // dictionary waits until every entity is created.
            lock (hierarchy.ArchetypeLookup)
            {
                foreach (BasicEntityStatDto dto in entityDtos)
                {
                    IMapArchetype archetype;
                    // Names are lower-cased with the current culture before lookup, so a match
                    // depends on the lookup holding lower-case keys.
                    if (hierarchy.ArchetypeLookup.TryGetValue(dto.ArchetypeName.ToLower(), out archetype))
                    {
                        // This method doesn't store the new entity; the room is passed to the
                        // Entity constructor instead.
                        new Entity(dto.Name, archetype, this);
                    }
                    else
                    {
                        // Entities with an unknown archetype are logged and dropped, so the room
                        // can end up with fewer entities than the DTO lists.
                        Log.Log__Warning("Archetype '{0}' wasn't found in the archetype look up for entity '{1}'.",
                            dto.ArchetypeName, dto.Name);
                    }
                }
            }
        }
        #endregion // Private Methods
    } // Room
} // LORVIVIO.Model.Map3 namespace
