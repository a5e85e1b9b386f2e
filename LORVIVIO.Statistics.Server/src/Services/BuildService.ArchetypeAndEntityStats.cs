/*
 * Stores per-build statistics for archetypes and for placed entities, turning incoming bundles
 * into stat entities through AutoMapper and finding related rows with NHibernate criteria queries
 * through the repository locator. An archetype stat is attached to a map section stat that must
 * already exist for the build, level and section. An entity stat is attached to an archetype stat
 * that must already exist, plus one parent: a map section stat, an interior archetype stat or a
 * room stat. So map section stats have to be created first, then archetype stats, then entity
 * stats. Both methods replace a matching earlier record by deleting it before saving the new one,
 * and they report bad input as WebFaultException with BadRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using AutoMapper;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Geometries;
using NHibernate;
using NHibernate.Criterion;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{

    public partial class BuildService : GameAssetServiceBase<Build, BuildDto, BuildDtos>, IBuildService
    {
        /// <summary>
        /// Builds one ArchetypeStat from a bundle and saves it. It resolves the build, level and
        /// map section, picks the archetype entity type from the bundle's runtime type and finds
        /// the map section stat it belongs to. It then deletes any earlier stat for the same build,
        /// map section stat and archetype, and fills in the new stat's child collections.
        /// Type-specific extras are added for simple, interior and stated anim bundles.
        /// </summary>
        private void CreateArchetypeStatCommand(IRepositoryLocator locator, String buildIdentifier, String levelHash, String mapSectionHash, ArchetypeStatBundle bundle)
        {
            // Get the build instance.
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level = GetAssetByIdentifier<Level>(locator, levelHash, true);
            MapSection section = GetAssetByIdentifier<MapSection>(locator, mapSectionHash, true);

            // Get the archetype instance.
            Archetype archetype = null;
            // The bundle's concrete class decides which archetype type is looked up. For example,
            // a DrawableArchetypeStatBundle resolves its ArchetypeIdentifier as a
            // DrawableArchetype. A bundle of any class not tested here is rejected below.
            if (bundle is DrawableArchetypeStatBundle)
            {
                archetype = GetAssetByIdentifier<DrawableArchetype>(locator, bundle.ArchetypeIdentifier, true);
            }
            else if (bundle is FragmentArchetypeStatBundle)
            {
                archetype = GetAssetByIdentifier<FragmentArchetype>(locator, bundle.ArchetypeIdentifier, true);
            }
            else if (bundle is InteriorArchetypeStatBundle)
            {
                archetype = GetAssetByIdentifier<InteriorArchetype>(locator, bundle.ArchetypeIdentifier, true);
            }
            else if (bundle is StatedAnimArchetypeStatBundle)
            {
                archetype = GetAssetByIdentifier<StatedAnimArchetype>(locator, bundle.ArchetypeIdentifier, true);
            }
            else
            {
                // The fault message carries the bundle's full type name, so the caller can see
                // which bundle class was not recognised.
                throw new WebFaultException<String>(String.Format("Unknown archetype stat bundle type '{0}' encountered while creating an archetype stat.", bundle.GetType().FullName), HttpStatusCode.BadRequest);
            }

            // Grab the map section stat for this given build/level/map section.
            DetachedCriteria criteria = DetachedCriteria.For<MapSectionStat>();
            // The map section stat is matched on all three of build, level and map section, and
            // FindFirst takes the first match.
            criteria.Add(Restrictions.Eq("Build", build));
            criteria.Add(Restrictions.Eq("Level", level));
            criteria.Add(Restrictions.Eq("MapSection", section));
            MapSectionStat mapSectionStat = locator.FindFirst<MapSectionStat>(criteria);

            // Archetype stats can only hang off an existing map section stat, so the map hierarchy
            // must already have been stored for this build.
            if (mapSectionStat == null)
            {
                throw new WebFaultException<String>(
                    String.Format("Map section stat for build '{0}', level '{1}' and map section '{2}' doesn't yet exist.  Has the map hierarchy been created?", build.Identifier, level.Name, section.Name),
                    HttpStatusCode.BadRequest);
            }

            // Check whether or not we already have an archetype stat for this build/archetype combination and
            // delete it from the database if it already exists.
            criteria = DetachedCriteria.For<ArchetypeStat>();
            // The existing stat is found by build, map section stat and archetype, so sending the
            // same archetype for the same section again replaces the old stat instead of adding a
            // second one.
            criteria.Add(Restrictions.Eq("Build", build));
            criteria.Add(Restrictions.Eq("MapSectionStat", mapSectionStat));
            criteria.Add(Restrictions.Eq("Archetype", archetype));
            ArchetypeStat archetypeStatToDelete = locator.FindFirst<ArchetypeStat>(criteria);
            if (archetypeStatToDelete != null)
            {
                locator.Delete<ArchetypeStat>(archetypeStatToDelete);
            }

            // Create the shader and texture stat instances.
            CreateShadersAndTextures(locator, bundle);

            // Generate the archetype stat instance and store it in the database.
            ArchetypeStat archetypeStat = Mapper.Map<ArchetypeStatBundle, ArchetypeStat>(bundle);
            // AutoMapper fills the plain fields from the bundle. The entity references and the
            // geometry are set by hand in the lines that follow.
            archetypeStat.Build = build;
            archetypeStat.Archetype = archetype;
            archetypeStat.MapSectionStat = mapSectionStat;
            // Each bounding box corner is stored as a 3D point built from its X, Y and Z values.
            archetypeStat.BoundingBoxMin = new Point(new Coordinate(bundle.BoundingBox.Min.X, bundle.BoundingBox.Min.Y, bundle.BoundingBox.Min.Z));
            archetypeStat.BoundingBoxMax = new Point(new Coordinate(bundle.BoundingBox.Max.X, bundle.BoundingBox.Max.Y, bundle.BoundingBox.Max.Z));
            
            // Each TXD export size entry gets a back-reference to this archetype stat. An entry is
            // created for every DTO, including duplicate names.
            archetypeStat.TxdExportSizes = new List<TxdExportSizeStat<ArchetypeStat>>();
            foreach (TxdExportStatDto txdExportStatDto in bundle.TxdExportSizes)
            {
                archetypeStat.TxdExportSizes.Add(new TxdExportSizeStat<ArchetypeStat>(archetypeStat, txdExportStatDto.Name, txdExportStatDto.Size));
            }

            // Collision polygon counts are kept per collision-flags value, one child row per DTO,
            // each pointing back to this stat.
            archetypeStat.CollisionTypePolygonCounts = new List<CollisionPolyStat<ArchetypeStat>>();
            foreach (CollisionPolyStatDto collisionPolyStatDto in bundle.CollisionTypePolygonCounts)
            {
                archetypeStat.CollisionTypePolygonCounts.Add(new CollisionPolyStat<ArchetypeStat>(archetypeStat, collisionPolyStatDto.CollisionFlags, collisionPolyStatDto.PolygonCount));
            }

            // Handle any subclass specific processors.
            if (bundle is SimpleArchetypeStatBundle)
            {
                // The 'as' casts depend on AutoMapper having produced a SimpleMapArchetypeStat for
                // this bundle. Any other mapped type gives null here, and setting DrawableLods
                // then throws.
                SimpleArchetypeStatBundle sub = (bundle as SimpleArchetypeStatBundle);
                SimpleMapArchetypeStat sma = (archetypeStat as SimpleMapArchetypeStat);
                sma.DrawableLods = new List<DrawableLodStat>();
                foreach (DrawableLodStatDto drawableLodStat in sub.DrawableLods)
                {
                    DrawableLodStat drawableLod = Mapper.Map<DrawableLodStatDto, DrawableLodStat>(drawableLodStat);
                    drawableLod.ArchetypeStat = sma;
                    // The LOD level value from the DTO is resolved to its stored
                    // MapDrawableLODLevel enum reference instead of being copied as a number.
                    drawableLod.LodLevel = GetEnumReferenceByValue<MapDrawableLODLevel>(locator, drawableLodStat.LodLevel);
                    sma.DrawableLods.Add(drawableLod);
                }
            }
            else if (bundle is InteriorArchetypeStatBundle)
            {
                InteriorArchetypeStatBundle sub = (bundle as InteriorArchetypeStatBundle);
                // Like the simple branch, this depends on the mapped stat being an
                // InteriorArchetypeStat.
                InteriorArchetypeStat iaStat = (archetypeStat as InteriorArchetypeStat);

                // Generate some room stats.
                Dictionary<String, RoomStat> roomMapping = new Dictionary<String, RoomStat>();
                // Each room stat is added to roomMapping under its room identifier so the portals
                // below can find it. A bundle that lists the same room identifier twice makes
                // Dictionary.Add throw.
                iaStat.RoomStats = new List<RoomStat>();
                foreach (RoomStatBundle roomBundle in sub.Rooms)
                {
                    // Create the room stat instance.
                    RoomStat roomStat = Mapper.Map<RoomStatBundle, RoomStat>(roomBundle);
                    roomStat.Build = build;
                    roomStat.InteriorStat = iaStat;
                    // Each room stat records the build, its owning interior stat and the Room
                    // asset it measures, so entity stats can later find it by build and room.
                    roomStat.Room = GetAssetByIdentifier<Room>(locator, roomBundle.RoomIdentifier, true);
                    roomStat.BoundingBoxMin = new Point(new Coordinate(roomBundle.BoundingBox.Min.X, roomBundle.BoundingBox.Min.Y, roomBundle.BoundingBox.Min.Z));
                    roomStat.BoundingBoxMax = new Point(new Coordinate(roomBundle.BoundingBox.Max.X, roomBundle.BoundingBox.Max.Y, roomBundle.BoundingBox.Max.Z));

                    // Create the shader and texture stat instances.
                    CreateShadersAndTextures(locator, roomBundle);

                    // Now create the txd stat instances.
                    roomStat.TxdExportSizes = new List<TxdExportSizeStat<RoomStat>>();
                    foreach (TxdExportStatDto txdExportStatDto in bundle.TxdExportSizes)
                    {
                        roomStat.TxdExportSizes.Add(new TxdExportSizeStat<RoomStat>(roomStat, txdExportStatDto.Name, txdExportStatDto.Size));
                    }

                    roomStat.CollisionTypePolygonCounts = new List<CollisionPolyStat<RoomStat>>();
                    foreach (CollisionPolyStatDto collisionPolyStatDto in bundle.CollisionTypePolygonCounts)
                    {
                        roomStat.CollisionTypePolygonCounts.Add(new CollisionPolyStat<RoomStat>(roomStat, collisionPolyStatDto.CollisionFlags, collisionPolyStatDto.PolygonCount));
                    }

                    // Now make the connections between the shader stats and the room stat.
                    LinkShaderStatsToGameAssetStat(locator, roomStat, roomBundle);

                    // The room stat is saved with the interior stat rather than on its own here,
                    // through the RoomStats collection.
                    iaStat.RoomStats.Add(roomStat);
                    roomMapping.Add(roomBundle.RoomIdentifier, roomStat);
                }

                // Portals link up to two room stats from this bundle only.
                iaStat.PortalStats = new List<PortalStat>();
                foreach (OldPortalStatDto portalBundle in sub.Portals)
                {
                    PortalStat portalStat = new PortalStat();
                    portalStat.Name = portalBundle.Name;
                    portalStat.InteriorStat = iaStat;
                    // A room side is linked only when its identifier is non-empty and matches a
                    // room in this bundle, otherwise it stays unset. For example, a portal with
                    // RoomAIdentifier "r1" and an empty RoomBIdentifier gets only RoomStatA.
                    if (!String.IsNullOrEmpty(portalBundle.RoomAIdentifier) && roomMapping.ContainsKey(portalBundle.RoomAIdentifier))
                    {
                        portalStat.RoomStatA = roomMapping[portalBundle.RoomAIdentifier];
                    }

                    if (!String.IsNullOrEmpty(portalBundle.RoomBIdentifier) && roomMapping.ContainsKey(portalBundle.RoomBIdentifier))
                    {
                        portalStat.RoomStatB = roomMapping[portalBundle.RoomBIdentifier];
                    }
                    iaStat.PortalStats.Add(portalStat);
                }
            }
            else if (bundle is StatedAnimArchetypeStatBundle)
            {
                StatedAnimArchetypeStatBundle sub = (bundle as StatedAnimArchetypeStatBundle);
                StatedAnimArchetypeStat saaStat = (archetypeStat as StatedAnimArchetypeStat);

                // Connect up the component archetype stats to the stated anim archetype stat.
                saaStat.ComponentArchetypeStats = new List<ArchetypeStat>();
                // Component archetypes are matched to stats by build and archetype only, without
                // the map section. A component whose stat does not exist yet is skipped, so
                // component archetypes have to be stored before the stated anim archetype to be
                // linked.
                foreach (String archetypeIdentifier in sub.ComponentArchetypeIdentifiers)
                {
                    Archetype componentArchetype = GetAssetByIdentifier<Archetype>(locator, archetypeIdentifier, true);
                    criteria = DetachedCriteria.For<ArchetypeStat>();
                    criteria.Add(Restrictions.Eq("Build", build));
                    criteria.Add(Restrictions.Eq("Archetype", componentArchetype));

                    ArchetypeStat componentArchetypeStat = locator.FindFirst<ArchetypeStat>(criteria);

                    if (componentArchetypeStat != null)
                    {
                        saaStat.ComponentArchetypeStats.Add(componentArchetypeStat);
                    }
                }
            }

            // Now make the connections between the shader stats and the archetype stat.
            LinkShaderStatsToGameAssetStat(locator, archetypeStat, bundle);

            // Store the archetype stat.
            locator.Save<ArchetypeStat>(archetypeStat);
        }

        /// <summary>
        /// Builds one EntityStat from a bundle and saves it. It resolves the build, level, section,
        /// entity and archetype, finds the archetype stat for this build, then finds exactly one
        /// parent stat chosen by ParentType. Any earlier stat with the same entity, archetype stat
        /// and parent is deleted before the new one is mapped, linked to an optional LOD parent and
        /// saved.
        /// </summary>
        private void CreateEntityStatCommand(IRepositoryLocator locator, String buildIdentifier, String levelHash, String mapSectionHash, EntityStatBundle bundle)
        {
            // Get the build instance.
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level = GetAssetByIdentifier<Level>(locator, levelHash, true);
            MapSection section = GetAssetByIdentifier<MapSection>(locator, mapSectionHash, true);

            // Get the entity instance.
            Entity entity = GetAssetByIdentifier<Entity>(locator, bundle.EntityIdentifier, true);

            // Get the archetype instance.
            Archetype archetype = null;
            // Unlike the archetype method, the archetype type arrives as a string and is compared
            // with the simple class name. For example, "DrawableArchetype" selects
            // DrawableArchetype, while a namespace-qualified name would not match.
            if (bundle.ArchetypeType == typeof(DrawableArchetype).Name)
            {
                archetype = GetAssetByIdentifier<DrawableArchetype>(locator, bundle.ArchetypeIdentifier, true);
            }
            else if (bundle.ArchetypeType == typeof(FragmentArchetype).Name)
            {
                archetype = GetAssetByIdentifier<FragmentArchetype>(locator, bundle.ArchetypeIdentifier, true);
            }
            else if (bundle.ArchetypeType == typeof(InteriorArchetype).Name)
            {
                archetype = GetAssetByIdentifier<InteriorArchetype>(locator, bundle.ArchetypeIdentifier, true);
            }
            else if (bundle.ArchetypeType == typeof(StatedAnimArchetype).Name)
            {
                archetype = GetAssetByIdentifier<StatedAnimArchetype>(locator, bundle.ArchetypeIdentifier, true);
            }
            else
            {
                // The fault message includes the rejected type string.
                throw new WebFaultException<String>(String.Format("Unknown archetype type '{0}' encountered in bundle while creating an entity stat.", bundle.ArchetypeType), HttpStatusCode.BadRequest);
            }

            // Grab the archetype stat instance.
            DetachedCriteria criteria = DetachedCriteria.For<ArchetypeStat>();
            // The archetype stat is looked up by build and archetype, so
            // CreateArchetypeStatCommand must already have run for this archetype in this build.
            criteria.Add(Restrictions.Eq("Build", build));
            criteria.Add(Restrictions.Eq("Archetype", archetype));
            ArchetypeStat archetypeStat = locator.FindFirst<ArchetypeStat>(criteria);

            if (archetypeStat == null)
            {
                throw new WebFaultException<String>(
                    String.Format("Archetype stat for build '{0}', map section '{1}' and archetype '{2}' doesn't yet exist.  Have the archetypes been synced?", build.Identifier, section.Name, archetype.Name),
                    HttpStatusCode.BadRequest);
            }

            // Exactly one of these three parents is set by the ParentType branch below, and the
            // other two stay null. All three are written to the entity stat and used in the
            // lookups further down.
            MapSectionStat mapSectionStat = null;
            InteriorArchetypeStat interiorStat = null;
            RoomStat roomStat = null;

            // Only the "MapSection" parent uses the level and map section hashes passed in. The
            // interior and room parents are found through ParentIdentifier instead.
            if (bundle.ParentType == "MapSection")
            {
                // Grab the map section stat instance.
                criteria = DetachedCriteria.For<MapSectionStat>();
                criteria.Add(Restrictions.Eq("Build", build));
                criteria.Add(Restrictions.Eq("Level", level));
                criteria.Add(Restrictions.Eq("MapSection", section));
                mapSectionStat = locator.FindFirst<MapSectionStat>(criteria);

                if (mapSectionStat == null)
                {
                    throw new WebFaultException<String>(
                        String.Format("Map section stat for build '{0}' and map section '{1}' doesn't yet exist.  Has the map hierarchy been created?", build.Identifier, section.Name),
                        HttpStatusCode.BadRequest);
                }
            }
            else if (bundle.ParentType == "InteriorArchetype")
            {
                // The interior archetype is resolved from ParentIdentifier, and its stat is
                // queried as ArchetypeStat but returned as InteriorArchetypeStat.
                InteriorArchetype interior = GetAssetByIdentifier<InteriorArchetype>(locator, bundle.ParentIdentifier, true);

                // Grab the interior stat instance.
                criteria = DetachedCriteria.For<ArchetypeStat>();
                criteria.Add(Restrictions.Eq("Build", build));
                criteria.Add(Restrictions.Eq("Archetype", interior));
                interiorStat = locator.FindFirst<InteriorArchetypeStat>(criteria);

                if (interiorStat == null)
                {
                    throw new WebFaultException<String>(
                        String.Format("Interior archetype stat for build '{0}' and interior archetype '{1}' doesn't yet exist.  Have the archetypes stats been created yet?", build.Identifier, interior.Name),
                        HttpStatusCode.BadRequest);
                }
            }
            else if (bundle.ParentType == "Room")
            {
                // The room stat is matched by build and room. It exists only if an interior
                // archetype stat listing this room was stored earlier.
                Room room = GetAssetByIdentifier<Room>(locator, bundle.ParentIdentifier, true);

                // Grab the room stat instance.
                criteria = DetachedCriteria.For<RoomStat>();
                criteria.Add(Restrictions.Eq("Build", build));
                criteria.Add(Restrictions.Eq("Room", room));
                roomStat = locator.FindFirst<RoomStat>(criteria);

                if (roomStat == null)
                {
                    throw new WebFaultException<String>(
                        String.Format("Interior archetype stat for build '{0}' and room '{1}' doesn't yet exist.  Have the archetypes stats been created yet?", build.Identifier, room.Name),
                        HttpStatusCode.BadRequest);
                }
            }
            else
            {
                // A ParentType other than the three known strings is rejected before anything is
                // deleted or saved.
                throw new WebFaultException<String>(String.Format("Unknown parent type '{0}' encountered in bundle while creating an entity stat.", bundle.ParentType), HttpStatusCode.BadRequest);
            }

            // Check whether or not we already have an entity stat for this build/section/archetype combination and
            // delete it from the database if it exists, we're about to store a fresh one.
            criteria = DetachedCriteria.For<EntityStat>();
            // The earlier entity stat is matched on entity, archetype stat and all three parent
            // slots. Because the archetype stat was already filtered by build, a match belongs to
            // the same build too.
            criteria.Add(Restrictions.Eq("Entity", entity));
            criteria.Add(Restrictions.Eq("ArchetypeStat", archetypeStat));
            criteria.Add(Restrictions.Eq("MapSectionStat", mapSectionStat));
            criteria.Add(Restrictions.Eq("InteriorStat", interiorStat));
            criteria.Add(Restrictions.Eq("RoomStat", roomStat));

            EntityStat entityStatToDelete = locator.FindFirst<EntityStat>(criteria);
            if (entityStatToDelete != null)
            {
                locator.Delete<EntityStat>(entityStatToDelete);
            }

            // Generate the entity stat instance and store it in the database.
            EntityStat entityStat = Mapper.Map<EntityStatBundle, EntityStat>(bundle);
            // As with archetype stats, AutoMapper copies the plain fields and the references are
            // assigned here.
            entityStat.Build = build;
            entityStat.Entity = entity;
            entityStat.ArchetypeStat = archetypeStat;
            entityStat.MapSectionStat = mapSectionStat;
            entityStat.InteriorStat = interiorStat;
            entityStat.RoomStat = roomStat;
            entityStat.Location = new Point(new Coordinate(bundle.Position.X, bundle.Position.Y, bundle.Position.Z));

            // The bounding box is optional for entities. When it is null both corners are left
            // unset.
            if (bundle.BoundingBox != null)
            {
                entityStat.BoundingBoxMin = new Point(new Coordinate(bundle.BoundingBox.Min.X, bundle.BoundingBox.Min.Y, bundle.BoundingBox.Min.Z));
                entityStat.BoundingBoxMax = new Point(new Coordinate(bundle.BoundingBox.Max.X, bundle.BoundingBox.Max.Y, bundle.BoundingBox.Max.Z));
            }

            // The bundle's LodLevel is nullable, and .Value requires it to be present. The value
            // is resolved to its stored LodLevel enum reference.
            entityStat.LodLevel = GetEnumReferenceByValue<LodLevel>(locator, bundle.LodLevel.Value);

            // Handle the optional lod parent entity stat.
            EntityStat lodParent = null;
            // A LOD parent is linked only when its entity stat was already stored under the same
            // parent slots. If it was not, LodParent stays null, so parent entities have to be
            // sent before their children to be linked.
            if (!String.IsNullOrEmpty(bundle.LodParentEntityIdentifier))
            {
                Entity lodParentEntity = GetAssetByIdentifier<Entity>(locator, bundle.LodParentEntityIdentifier, true);
                criteria = DetachedCriteria.For<EntityStat>();
                criteria.Add(Restrictions.Eq("Entity", lodParentEntity));
                criteria.Add(Restrictions.Eq("MapSectionStat", mapSectionStat));
                criteria.Add(Restrictions.Eq("InteriorStat", interiorStat));
                criteria.Add(Restrictions.Eq("RoomStat", roomStat));
                lodParent = locator.FindFirst<EntityStat>(criteria);
            }
            // Assigned even when no parent was found, so the new stat's LodParent is null in that
            // case.
            entityStat.LodParent = lodParent;

            // Store the entity stat.
            locator.Save<EntityStat>(entityStat);
        }
    } // BuildService
}
