/*
 * Models an interior archetype built from rooms, portals and child entities, each exposed as a
 * streamable stat whose setter marks that stat as loaded. Data arrives by one of two routes.
 * LoadStatsFromExportData builds everything from a scene XML object, then derives the bounding box
 * and aggregate geometry figures from the rooms and referenced archetypes. Alternatively,
 * RequestStatistics asks the map hierarchy for stats and ProcessComplexArchetypeStat rebuilds
 * rooms, portals or entities from the returned DTOs. In both routes portals are resolved against
 * the rooms already built, by GUID on export and by hash from DTOs, so rooms have to be in place
 * before portals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Interior archetype.
    /// </summary>
    public class InteriorArchetype : 
        MapArchetypeBase, 
        IInteriorArchetype
    {
        #region Properties

        /// <summary>
        /// Child rooms.
        /// </summary>
        [Browsable(false)]
        [StreamableStat("4B560BA4-07E2-43B3-A683-F576E27EC5F8")]
        public ObservableCollection<IRoom> Rooms
        {
            get { return m_rooms; }
            private set
            {
                // Replacing the collection notifies a change under the Rooms property name and
                // marks the Rooms stat as loaded; Portals and ChildEntities use the same pattern.
                SetPropertyValue(ref m_rooms, value, StandardPropertyNames.Rooms);
                SetStatLodaded(StreamableInteriorArchetypeStat.Rooms, true);
            }
        }
        private ObservableCollection<IRoom> m_rooms;

        /// <summary>
        /// Child portals.
        /// </summary>
        [Browsable(false)]
        [StreamableStat("07B32B8D-6F84-4A97-9C1A-F5111DC29A81")]
        public ObservableCollection<IPortal> Portals
        {
            get { return m_portals; }
            private set
            {
                SetPropertyValue(ref m_portals, value, StandardPropertyNames.Portals);
                SetStatLodaded(StreamableInteriorArchetypeStat.Portals, true);
            }
        }
        private ObservableCollection<IPortal> m_portals;
        
        /// <summary>
        /// Child entities.
        /// </summary>
        [Browsable(false)]
        [StreamableStat("5A5008F0-82CD-4A00-A7CB-EACB4061C9FC")]
        public ObservableCollection<IEntity> ChildEntities
        {
            get { return m_childEntities; }
            private set
            {
                SetPropertyValue(ref m_childEntities, value, StandardPropertyNames.ChildEntities);
                // The property is ChildEntities but the stat it marks is named Entities, which is
                // also the stat ProcessComplexArchetypeStat checks for.
                SetStatLodaded(StreamableInteriorArchetypeStat.Entities, true);
            }
        }
        private ObservableCollection<IEntity> m_childEntities;

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Interior name.</param>
        /// <param name="parent">Parent section.</param>
        public InteriorArchetype(string name, IMapSection parent)
            : base(name, parent)
        {
        }

        #endregion // Constructor(s)

        #region Static Controller Methods

        /// <summary>
        /// Populate statistics from a SceneXml object.
        /// </summary>
        public override void LoadStatsFromExportData(TargetObjectDef sceneObject, Scene scene)
        {
            // The LOD distance is taken straight from the interior's own scene object before any
            // children are processed.
            LodDistance = sceneObject.GetLODDistance();

            // Childrens
            ChildEntities = new ObservableCollection<IEntity>();
            // The first pass covers every child that is neither a room nor a portal, and only
            // objects that carry neither of the two don't-export flags.
            foreach (TargetObjectDef child in sceneObject.Children.Where(
                item => !(item.IsMloRoom() || item.IsMloPortal())))
            {
                if (child.IsObject() && !child.DontExport() && 
                    !child.DontExportIDE())
                {
                    // Reference-style children (internal ref, ref, xref) become entities directly,
                    // while any other object first gets its own drawable archetype, which is
                    // loaded and registered in the parent section before its entity is processed.
                    if (child.IsRefInternalObject() || child.IsRefObject()
                        || child.IsXRef() || child.IsInternalRef())
                    {
                        // Creation entities children.
                        Util.Creation.ProcessEntity(this, child);
                    }
                    else
                    {
                        // Create a drawable archetype and its entity.
                        DrawableArchetype anInterior = new DrawableArchetype(
                            child.Name, ParentSection);
                        anInterior.LoadStatsFromExportData(child, scene);
                        ParentSection.Archetypes.Add(anInterior);
                        Util.Creation.ProcessEntity(this, child);
                    }
                }
            }

            // Rooms are created next and indexed by their scene GUID so the portal pass can
            // resolve the room GUIDs stored on each portal; Dictionary.Add throws if two room
            // children share a GUID.
            Rooms = new ObservableCollection<IRoom>();
            Dictionary<Guid, IRoom> guidRooms = 
                new Dictionary<Guid, IRoom>();
            foreach (TargetObjectDef child in sceneObject.Children.Where(
                item => item.IsMloRoom()))
            {
                IRoom oRoom = new Room(child.Name, this);
                ((Room)oRoom).LoadStatsFromExportData(child, scene);
                this.Rooms.Add(oRoom);
                guidRooms.Add(child.Guid, oRoom);
            }

            Portals = new ObservableCollection<IPortal>();
            foreach (TargetObjectDef child in sceneObject.Children.Where(
                item => item.IsMloPortal()))
            {
                // Both room links are read from portal parameters and default to Guid.Empty when
                // the parameter is missing.
                Guid firstRoomGuid = child.GetParameter<Guid>(
                    ParamNames.MLOPORTAL_FIRST_ROOM, 
                    Guid.Empty);
                Guid secondRoomGuid = child.GetParameter<Guid>(
                    ParamNames.MLOPORTAL_SECOND_ROOM, 
                    Guid.Empty);

                IRoom firstRoom = null;
                if (guidRooms.ContainsKey(firstRoomGuid))
                {
                    firstRoom = guidRooms[firstRoomGuid];
                }
                IRoom secondRoom = null;
                if (guidRooms.ContainsKey(secondRoomGuid))
                {
                    secondRoom = guidRooms[secondRoomGuid];
                }

                // A portal is kept when at least one side resolves: one whose first GUID matches a
                // room and second does not becomes a Portal with a null second room, while one
                // matching neither is dropped.
                if (firstRoom != null || secondRoom != null)
                {
                    Portals.Add(new Portal(child.Name, this, firstRoom, secondRoom));
                }
            }

            // These run last because both read the Rooms and ChildEntities collections filled
            // above.
            ComputeBoundingBox();
            GatherStatistics();
        }

        #endregion // Static Controller Methods

        #region MapArchetypeBase Overrides

        /// <summary>
        /// Requests the statistics needed to load the stats specified by groupId.
        /// </summary>
        public override void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            // Like fragments, interiors delegate the request to the hierarchy, passing themselves
            // so results can be routed back.
            ParentSection.MapHierarchy.RequestStatisticsForInterior(this, statsToLoad, async);
        }

        /// <summary>
        /// Processes a complex property statistic sent back from the server.
        /// </summary>
        protected override void ProcessComplexArchetypeStat(ArchetypeStatDto dto, StreamableStat stat)
        {
            // Rooms, portals and entities each come from their own list on the interior DTO; any
            // other stat falls through to the base class.
            InteriorArchetypeStatDto intArchDto = dto as InteriorArchetypeStatDto;

            if (stat == StreamableInteriorArchetypeStat.Rooms)
            {
                ProcessRoomStats(intArchDto.RoomStats);
            }
            else if (stat == StreamableInteriorArchetypeStat.Portals)
            {
                ProcessPortalStats(intArchDto.PortalStats);
            }
            else if (stat == StreamableInteriorArchetypeStat.Entities)
            {
                ProcessEntityStats(intArchDto.Entities);
            }
            else
            {
                base.ProcessComplexArchetypeStat(dto, stat);
            }
        }

        #endregion // MapArchetypeBase Overrides

        #region Private Methods

        /// <summary>
        /// Grabs all the interior children sorted into each respective component.
        /// </summary>
        private Util.CategorisedObjects CategoriseSceneObjects(
            IEnumerable<TargetObjectDef> sceneObjects)
        {
            // Sorts scene objects into fragments, entities, drawables and animation groups, with
            // each object handled by at most one of the branches below thanks to the continue
            // statements.
            Util.CategorisedObjects cObjs = new Util.CategorisedObjects();
            foreach (TargetObjectDef child in sceneObjects)
            {
                // Fragments are only collected when they have no drawable LOD children, and are
                // never treated as plain objects afterwards.
                if (child.IsFragment())
                {
                    // Only add fragments that have no drawable lods e.g. no parts.
                    bool hasDrawableLODs =
                        child.DrawableLOD.Children != null &&
                        child.DrawableLOD.Children != null &&
                        child.DrawableLOD.Children.Count() > 0;

                    if (!hasDrawableLODs)
                        cObjs.Fragments.Add(child);
                    continue;
                }

                if (child.IsObject())
                {
                    // If this object is a ref or xref just add it to my entities
                    if (child.IsRefObject() || child.IsInternalRef() || child.IsRefInternalObject() ||
                        child.IsXRef())
                    {
                        // Only export entities if there is no lod parent.
                        if (child.LOD == null || child.LOD.Parent == null)
                            cObjs.Entities.Add(child);
                        continue;
                    }

                    // Only export archetypes if there are no lod parents
                    // NOTE: Some objects can't be added as an archetype as they are used as an entity too
                    //      we are solving this by exporting  multiple copies of the definition in these cases
                    if (child.DrawableLOD.Children == null || child.DrawableLOD.Parent == null)
                    {
                        cObjs.Drawables.Add(child);
                        cObjs.Entities.Add(child);
                    }
                    continue;
                }

                if (child.IsStatedAnim())
                {
                    if (child.Attributes.ContainsKey(AttrNames.OBJ_GROUP_NAME))
                    {
                        String groupName = child.Attributes[AttrNames.OBJ_GROUP_NAME] as String;
                        if (groupName != null)
                        {
                            // Group names are lowercased before use, so "Door" and "door" land in
                            // the same list, which is created the first time a name is seen.
                            if (!cObjs.AnimGroups.ContainsKey(groupName.ToLower()))
                                cObjs.AnimGroups.Add(groupName.ToLower(), new List<TargetObjectDef>());
                            cObjs.AnimGroups[groupName.ToLower()].Add(child);
                        }
                    }
                }
            }
            return cObjs;
        }

        private void ComputeBoundingBox()
        {
            // Starts from a new box and expands it by every room's box, then every child entity's
            // box.
            BoundingBox3f oBoundingBox = new BoundingBox3f();
            foreach (IRoom child in Rooms)
                oBoundingBox.Expand(child.BoundingBox);
            foreach (IEntity child in ChildEntities)
                oBoundingBox.Expand(child.BoundingBox);

            // And store it.
            this.BoundingBox = oBoundingBox;
        }

        private void GatherStatistics()
        {
            // Every aggregate is reset first, so each call recomputes the totals instead of adding
            // to previous results.
            this.Shaders = new IShader[] { };
            this.ExportGeometrySize = 0;
            this.PolygonCount = 0;
            this.CollisionPolygonCount = 0;
            this.CollisionTypePolygonCounts = new Dictionary<CollisionType, uint>();
            this.TxdExportSizes = new Dictionary<String, uint>();
            this.HasAttachedLight = false;
            this.HasExplosiveEffect = false;

            List<IShader> shaders = new List<IShader>();
            // Polygon, collision and geometry-size figures are summed across rooms; for example,
            // rooms with 10 and 5 polygons of one collision type give that type a total of 15.
            foreach (IRoom child in this.Rooms)
            {
                shaders.AddRange(child.Shaders);
                this.PolygonCount += child.PolygonCount;
                this.CollisionPolygonCount += child.CollisionPolygonCount;
                this.ExportGeometrySize += child.ExportGeometrySize;

                // Collision
                foreach (KeyValuePair<CollisionType, uint> kvp in child.CollisionTypePolygonCounts)
                {
                    if (!this.CollisionTypePolygonCounts.ContainsKey(kvp.Key))
                        this.CollisionTypePolygonCounts.Add(kvp.Key, 0);
                    CollisionTypePolygonCounts[kvp.Key] += kvp.Value;
                }

                // TXD
                foreach (KeyValuePair<String, uint> kvp in child.TxdExportSizes)
                {
                    // TXD sizes are not summed: the first size seen for a TXD name is kept and
                    // later entries with the same name are ignored.
                    if (!this.TxdExportSizes.ContainsKey(kvp.Key))
                        this.TxdExportSizes.Add(kvp);
                }
            }

            // Only entities that resolve to a referenced archetype contribute, using that
            // archetype's figures.
            IEnumerable<IEntity> refchilds = ChildEntities.Where<IEntity>(
                item => item.ReferencedArchetype != null);
            foreach (IEntity child in refchilds)
            {
                IMapArchetype mapRef = (child.ReferencedArchetype as IMapArchetype);

                // Counts are added per entity, so two entities referencing the same archetype add
                // its polygon count twice.
                shaders.AddRange(mapRef.Shaders);
                this.PolygonCount += mapRef.PolygonCount;
                this.CollisionPolygonCount += mapRef.CollisionPolygonCount;
                this.ExportGeometrySize += mapRef.ExportGeometrySize;

                // Collision
                foreach (KeyValuePair<CollisionType, uint> kvp in mapRef.CollisionTypePolygonCounts)
                {
                    if (!this.CollisionTypePolygonCounts.ContainsKey(kvp.Key))
                        this.CollisionTypePolygonCounts.Add(kvp.Key, 0);
                    CollisionTypePolygonCounts[kvp.Key] += kvp.Value;
                }

                // TXD
                if (!child.IsReference)
                {
                    foreach (KeyValuePair<String, uint> kvp in mapRef.TxdExportSizes)
                    {
                        if (!this.TxdExportSizes.ContainsKey(kvp.Key))
                            this.TxdExportSizes.Add(kvp);
                    }
                }
            }

            // Shaders gathered from rooms and archetypes are reduced with Distinct, so a shader
            // reached through several sources appears once.
            this.Shaders = shaders.Distinct().ToArray();
        }

        private void ProcessRoomStats(List<BasicRoomStatDto> roomDtos)
        {
            // Replaces the rooms with new Room objects that carry only the DTO name; BeginUpdate
            // and EndUpdate bracket the additions.
            Rooms = new ObservableCollection<IRoom>();
            Rooms.BeginUpdate();

            foreach (BasicRoomStatDto dto in roomDtos)
            {
                Room room = new Room(dto.Name, this);
                Rooms.Add(room);
            }

            Rooms.EndUpdate();
        }

        private void ProcessPortalStats(List<LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles.PortalStatDto> portalDtos)
        {
            Portals = new ObservableCollection<IPortal>();
            Portals.BeginUpdate();

            // Rooms are indexed by hash from the current Rooms collection, so the Rooms stat must
            // be processed first; ToDictionary throws if two rooms share a hash.
            Dictionary<uint, IRoom> roomLookup = Rooms.ToDictionary(item => item.Hash);
            foreach (LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles.PortalStatDto portalDto in portalDtos)
            {
                IRoom roomA = null;
                if (roomLookup.ContainsKey(portalDto.RoomAIdentifier))
                {
                    roomA = roomLookup[portalDto.RoomAIdentifier];
                }

                IRoom roomB = null;
                if (roomLookup.ContainsKey(portalDto.RoomBIdentifier))
                {
                    roomB = roomLookup[portalDto.RoomBIdentifier];
                }

                // Same rule as the export path: a portal is created when at least one room
                // identifier resolves, and dropped otherwise.
                if (roomA != null || roomB != null)
                {
                    Portal portal = new Portal(portalDto.Name, this, roomA, roomB);
                    Portals.Add(portal);
                }
            }

            Portals.EndUpdate();
        }

        private void ProcessEntityStats(List<BasicEntityStatDto> entityDtos)
        {
            ChildEntities = new ObservableCollection<IEntity>();
            ChildEntities.BeginUpdate();

            // The hierarchy's archetype lookup stays locked for the whole loop, and archetype
            // names are matched in lowercase.
            lock (ParentSection.MapHierarchy.ArchetypeLookup)
            {
                foreach (BasicEntityStatDto dto in entityDtos)
                {
                    if (ParentSection.MapHierarchy.ArchetypeLookup.ContainsKey(dto.ArchetypeName.ToLower()))
                    {
                        IArchetype archetype = ParentSection.MapHierarchy.ArchetypeLookup[dto.ArchetypeName.ToLower()];
                        Entity entity = new Entity(dto.Name, archetype, this);
                    }
                    else
                    {
                        // An entity whose archetype is missing from the lookup is logged and
                        // skipped, so fewer entities than DTOs can result.
                        Log.Log__Warning(
                            "Archetype '{0}' wasn't found in the archetype look up for entity '{1}'.",
                            dto.ArchetypeName,
                            dto.Name
                        );
                    }
                }
            }

            ChildEntities.EndUpdate();
        }
        #endregion // Private Methods

        #region Object Overrides

        /// <summary>
        /// Return string representation for debugging.
        /// </summary>
        /// <returns>String.</returns>
        public override string ToString()
        {
            // The hash is appended directly after the bracketed name with no separator.
            return String.Format("Interior Archetype: [{0}]{1}", Name, Hash);
        }
        #endregion // Object Overrides
    }
} // LORVIVIO.Model.Map3 namespace
