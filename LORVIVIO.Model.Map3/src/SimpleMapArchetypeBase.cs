/*
 * Holds the per-archetype data of a simple map archetype: collision group, collision bake flags,
 * dynamic and fixed flags, spawn points, and a table of drawable LODs keyed by level. There are
 * two ways to fill it. LoadStatsFromDrawableObject reads a SceneXml drawable object.
 * ProcessComplexArchetypeStat reads database DTOs for the two collection stats. Every property has
 * a protected setter that stores the value through SetPropertyValue and then calls SetStatLodaded
 * for the matching StreamableSimpleMapArchetypeStat, so both load paths go through the same
 * setters. Spawn points are gathered by recursing through scene children, and LODs are gathered by
 * following the DrawableLOD.Parent chain.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class SimpleMapArchetypeBase : MapArchetypeBase, ISimpleMapArchetype
    {
        #region Private Variables
        /// <summary>
        /// 
        /// </summary>
        private bool m_isDynamic;

        /// <summary>
        /// 
        /// </summary>
        private bool m_isFixed;

        /// <summary>
        /// 
        /// </summary>
        private string m_collisionGroup;

        /// <summary>
        /// 
        /// </summary>
        private bool m_forceBakeCollision;

        /// <summary>
        /// 
        /// </summary>
        private bool m_neverBakeCollision;

        /// <summary>
        /// 
        /// </summary>
        private IDictionary<MapDrawableLODLevel, IMapDrawableLOD> m_drawableLods;

        /// <summary>
        /// 
        /// </summary>
        private ICollection<ISpawnPoint> m_spawnPoints;
        #endregion // Private Variables

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("48871690-903A-499C-BFE4-7C022864D141")]
        public bool IsDynamic
        {
            get { return m_isDynamic; }
            protected set
            {
                // The value is stored through SetPropertyValue first and the stat is flagged
                // second; every setter in this class uses this same two-step pattern.
                this.SetPropertyValue(ref m_isDynamic, value, "IsDynamic");
                this.SetStatLodaded(StreamableSimpleMapArchetypeStat.IsDynamic, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("63EEE483-B521-41C8-8D92-606D67C02ED0")]
        public bool IsFixed
        {
            get { return m_isFixed; }
            protected set
            {
                this.SetPropertyValue(ref m_isFixed, value, "IsFixed");
                this.SetStatLodaded(StreamableSimpleMapArchetypeStat.IsFixed, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("C625FB20-E5B9-4BF2-A478-141DBBD29DA4")]
        public string CollisionGroup
        {
            get { return m_collisionGroup; }
            protected set
            {
                // HasDefaultCollisionGroup is passed as an extra name because that getter has no
                // setter and is computed from CollisionGroup.
                this.SetPropertyValue(ref m_collisionGroup,value,"CollisionGroup","HasDefaultCollisionGroup");
                this.SetStatLodaded(StreamableSimpleMapArchetypeStat.CollisionGroup, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool HasDefaultCollisionGroup
        {
            get
            {
                // This is true when the stored group equals the SceneXml default.
                // GetCollisionGroup leaves the default in place only when the parent section
                // exports entities, or when the section's own name equals the default.
                return (CollisionGroup == LORVIVIO.SceneXml.AttrDefaults.OBJ_COLLISION_GROUP);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("4C234941-1217-4850-B7A7-87FFEB4BF123")]
        public bool ForceBakeCollision
        {
            get { return m_forceBakeCollision; }
            protected set 
            { 
                this.SetPropertyValue(ref m_forceBakeCollision, value, "ForceBakeCollision");
                this.SetStatLodaded(StreamableSimpleMapArchetypeStat.ForceBakeCollision, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("B80EE81E-F3A6-494C-BF72-5BD4674B6936")]
        public bool NeverBakeCollision
        {
            get { return m_neverBakeCollision; }
            protected set 
            { 
                this.SetPropertyValue(ref m_neverBakeCollision, value, "NeverBakeCollision");
                this.SetStatLodaded(StreamableSimpleMapArchetypeStat.NeverBakeCollision, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [StreamableStat("2E96EB8B-18A4-4322-B4E1-4C432BF27357")]
        public IDictionary<MapDrawableLODLevel, IMapDrawableLOD> DrawableLODs
        {
            get { return m_drawableLods; }
            protected set
            {
                this.SetPropertyValue(ref m_drawableLods, value, "DrawableLODs");
                this.SetStatLodaded(StreamableSimpleMapArchetypeStat.DrawableLODs, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("905F9328-03B0-48A3-918B-D88A1C3E7DF4")]
        public ICollection<ISpawnPoint> SpawnPoints
        {
            get { return m_spawnPoints; }
            protected set
            {
                this.SetPropertyValue(ref m_spawnPoints, value, "SpawnPoints");
                this.SetStatLodaded(StreamableSimpleMapArchetypeStat.SpawnPoints, true);
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        public SimpleMapArchetypeBase(string name, IMapSection parent)
            : base(name, parent)
        {
        }
        #endregion // Constructor(s)

        #region Protected Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="drawableSceneObject"></param>
        /// <param name="scene"></param>
        protected override void LoadStatsFromDrawableObject(LORVIVIO.SceneXml.TargetObjectDef drawableSceneObject, LORVIVIO.SceneXml.Scene scene)
        {
            // The base loader runs first, then this class's own fields are set.
            base.LoadStatsFromDrawableObject(drawableSceneObject, scene);
            CollisionGroup = GetCollisionGroup(drawableSceneObject);
            ForceBakeCollision = drawableSceneObject.HasForceBakeCollisionFlag();
            NeverBakeCollision = drawableSceneObject.HasNeverBakeCollisionFlag();
            SpawnPoints = RetrieveChildSpawnPoints(drawableSceneObject);
            // A fresh dictionary must be assigned before GetDrawableLODs, because WalkDrawableLODs
            // adds entries straight into DrawableLODs; a reload therefore drops any LODs from an
            // earlier load.
            DrawableLODs = new Dictionary<LORVIVIO.Model.Common.Map.MapDrawableLODLevel, LORVIVIO.Model.Common.Map.IMapDrawableLOD>();
            GetDrawableLODs(drawableSceneObject);
            // A missing attribute falls back to the SceneXml default for that flag.
            IsDynamic = drawableSceneObject.GetAttribute<bool>(LORVIVIO.SceneXml.AttrNames.OBJ_IS_DYNAMIC, LORVIVIO.SceneXml.AttrDefaults.OBJ_IS_DYNAMIC);
            IsFixed = drawableSceneObject.GetAttribute<bool>(LORVIVIO.SceneXml.AttrNames.OBJ_IS_FIXED, LORVIVIO.SceneXml.AttrDefaults.OBJ_IS_FIXED);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="stat"></param>
        protected override void ProcessComplexArchetypeStat(ArchetypeStatDto dto, LORVIVIO.Model.Common.StreamableStat stat)
        {
            // This class handles only the SpawnPoints and DrawableLODs stats. Each of those
            // returns early, so the base class never sees them; every other stat is forwarded to
            // the base.
            SimpleMapArchetypeStatDto simpleDto = dto as SimpleMapArchetypeStatDto;
            if (stat == LORVIVIO.Model.Common.Map.StreamableSimpleMapArchetypeStat.SpawnPoints)
            {
                ProcessSpawnPointStats(simpleDto.SpawnPoints);
                return;
            }
            else if (stat == LORVIVIO.Model.Common.Map.StreamableSimpleMapArchetypeStat.DrawableLODs)
            {
                ProcessDrawableLodStats(simpleDto.DrawableLods);
                return;
            }
            base.ProcessComplexArchetypeStat(dto, stat);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sceneObject"></param>
        /// <returns></returns>
        protected string GetCollisionGroup(TargetObjectDef sceneObject)
        {
            // With entity export enabled on the parent section, the attribute is never read and
            // the default is returned.
            string collisionGroup = LORVIVIO.SceneXml.AttrDefaults.OBJ_COLLISION_GROUP;

            if (!this.ParentSection.ExportEntities)
            {
                collisionGroup = sceneObject.GetAttribute<string>(LORVIVIO.SceneXml.AttrNames.OBJ_COLLISION_GROUP, LORVIVIO.SceneXml.AttrDefaults.OBJ_COLLISION_GROUP);
                // An explicit or implicit default group is replaced by the section name. For
                // example, an object with no collision group attribute in section "X" gets "X".
                if (collisionGroup == LORVIVIO.SceneXml.AttrDefaults.OBJ_COLLISION_GROUP)
                {
                    collisionGroup = this.ParentSection.Name;
                }
            }

            return collisionGroup;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sceneObject"></param>
        /// <returns></returns>
        protected ICollection<ISpawnPoint> RetrieveChildSpawnPoints(TargetObjectDef sceneObject)
        {
            // The walk is depth-first over every descendant, not just direct children. An object
            // with no children yields an empty list, never null.
            List<ISpawnPoint> childSpawnPoints = new List<ISpawnPoint>();

            foreach (TargetObjectDef child in sceneObject.Children)
            {
                // Each matching child is wrapped with this archetype as owner. Its own children
                // are still searched whether or not it matched.
                if (child.Is2dfxSpawnPoint() == true)
                {
                    childSpawnPoints.Add(new LORVIVIO.Model.Asset.SpawnPoint(child, this));
                }

                // Add all spawn points who have this object as their parent
                childSpawnPoints.AddRange(RetrieveChildSpawnPoints(child));
            }

            return childSpawnPoints;
        }
        #endregion // Protected Methods

        #region Private Methods
        /// <summary>
        /// Retrieves the drawable LODs from the specified scene object.
        /// </summary>
        /// <param name="drawableSceneObject"></param>
        private void GetDrawableLODs(TargetObjectDef drawableSceneObject)
        {
            // The object itself is never stored. Its DrawableLOD.Parent becomes the HD entry, and
            // only when both Children and Parent are non-null.
            if (drawableSceneObject.DrawableLOD.Children != null && drawableSceneObject.DrawableLOD.Parent != null)
            {
                WalkDrawableLODs(drawableSceneObject.DrawableLOD.Parent, MapDrawableLODLevel.HD);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="drawableLodObject"></param>
        private void WalkDrawableLODs(TargetObjectDef drawableLodObject, MapDrawableLODLevel lodType)
        {
            // The level is compared as an integer against the number of members defined in
            // MapDrawableLODLevel. Each step up the chain adds one, so a chain longer than the
            // enum stops once the level reaches that count.
            if (lodType < MapDrawableLODLevel.HD ||
                lodType >= (MapDrawableLODLevel)System.Enum.GetValues(typeof(MapDrawableLODLevel)).Length)
            {
                return;
            }

            // Add would throw on a repeated key, but each step raises the level by one, so a
            // single walk into the freshly created dictionary never repeats a key.
            DrawableLODs.Add(lodType, new MapDrawableLOD(drawableLodObject, lodType));
            // The same Children-and-Parent test as in GetDrawableLODs decides whether there is a
            // next, coarser level to visit.
            if (drawableLodObject.DrawableLOD.Children != null && drawableLodObject.DrawableLOD.Parent != null)
            {
                WalkDrawableLODs(drawableLodObject.DrawableLOD.Parent, lodType + 1);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dtos"></param>
        private void ProcessSpawnPointStats(List<SpawnPointStatDto> dtos)
        {
            // The new empty list goes through the setter once, so the stat is marked loaded even
            // when dtos is empty. It is then filled in place through the getter.
            SpawnPoints = new List<ISpawnPoint>();
            foreach (SpawnPointStatDto drawableDto in dtos)
            {
                // Only the name comes from the DTO here; LoadStatsFromDatabase fills the rest of
                // the spawn point before it is added.
                Asset.SpawnPoint spawnPoint = new Asset.SpawnPoint(drawableDto.Name, this);
                spawnPoint.LoadStatsFromDatabase(drawableDto);
                SpawnPoints.Add(spawnPoint);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dtos"></param>
        private void ProcessDrawableLodStats(List<DrawableLodStatDto> dtos)
        {
            // Unlike WalkDrawableLODs, this path writes through the indexer, so two DTOs with the
            // same LodLevel leave only the later one.
            DrawableLODs = new Dictionary<LORVIVIO.Model.Common.Map.MapDrawableLODLevel, LORVIVIO.Model.Common.Map.IMapDrawableLOD>();
            foreach (DrawableLodStatDto dto in dtos)
            {
                DrawableLODs[dto.LodLevel] = new MapDrawableLOD(dto);
            }
        }
        #endregion // Private Methods
    } // SimpleMapArchetypeBase
}
