/*
 * Stores and reads per-build statistics for game levels and their map hierarchy, as private
 * command methods of the build service. A level stat is written by replacing any existing row for
 * the build and level pair, and it links to a background image that is looked up by its image
 * identifier. It is read back field by field according to the fetch request, and spawn points are
 * loaded afterwards in one batched query. The map hierarchy is rebuilt by deleting the top-level
 * node stats and saving the bundle's tree recursively. Area and section stats can only be updated
 * once that tree exists; otherwise a BadRequest web fault is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using AutoMapper;
using GisSharpBlog.NetTopologySuite.Geometries;
using NHibernate.Criterion;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{
    public partial class BuildService : GameAssetServiceBase<Build, BuildDto, BuildDtos>, IBuildService
    {
        #region Methods

        /// <summary>
        /// Replaces the level stat for one build and level. An existing row for that pair is
        /// deleted before a new entity is mapped from the bundle, so this method leaves at most one
        /// row per pair. Build and level are resolved first with throwIfNotExist set, so nothing is
        /// deleted or saved when either is unknown.
        /// </summary>
        private void CreateLevelStatCommand(IRepositoryLocator locator, String buildIdentifier, String levelHash, LevelStatBundleDto levelStatBundle)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, throwIfNotExist: true);
            Level level = GetAssetByIdentifier<Level>(locator, levelHash, throwIfNotExist: true);
            DetachedCriteria criteria = DetachedCriteria.For<LevelStat>()
                .Add(Restrictions.Eq("Build", build))
                .Add(Restrictions.Eq("Level", level));
            LevelStat levelStat = locator.FindFirst<LevelStat>(criteria);
            if (levelStat != null)
            {
                locator.Delete(levelStat);
            }
            // Images are shared by BugstarId. If an image with that id already exists it is reused
            // as it is, and the bundle's ImageData is ignored. A resent bundle with the same id
            // but new image data therefore keeps the stored image.
            criteria = DetachedCriteria.For<LevelImage>()
                .Add(Restrictions.Eq("BugstarId", levelStatBundle.ImageBugstarId));
            LevelImage levelImage = locator.FindFirst<LevelImage>(criteria);
            if (levelImage == null)
            {
                levelImage = new LevelImage();
                levelImage.BugstarId = levelStatBundle.ImageBugstarId;
                levelImage.ImageData = levelStatBundle.ImageData;
                locator.SaveOrUpdate(levelImage);
            }

            // The mapper builds a fresh entity, and the build, level and image references are set
            // afterwards, so they override anything the mapping produced.
            levelStat = Mapper.Map<LevelStatBundleDto, LevelStat>(levelStatBundle);
            levelStat.Build = build;
            levelStat.Level = level;
            levelStat.BackgroundImage = levelImage;
            // Both corners are optional and are handled independently; a null corner leaves that
            // property as the mapper left it. For example, a lower-left of (10, 20) becomes a
            // Point at coordinate (10, 20).
            if (levelStatBundle.LowerLeft != null)
            {
                levelStat.LowerLeft = new Point(new Coordinate(levelStatBundle.LowerLeft.X, levelStatBundle.LowerLeft.Y));
            }
            if (levelStatBundle.UpperRight != null)
            {
                levelStat.UpperRight = new Point(new Coordinate(levelStatBundle.UpperRight.X, levelStatBundle.UpperRight.Y));
            }
            locator.SaveOrUpdate(levelStat);
        }

        /// <summary>
        /// Returns one DTO per level stat row of the build whose level identifier is in
        /// AssetIdentifiers. Identifiers without a row are skipped silently, so the list can be
        /// shorter than the request. Only the requested stats are filled in, and the rest keep
        /// their defaults.
        /// </summary>
        private List<LevelStatDto> GetMultipleLevelStatsCommand(IRepositoryLocator locator, String buildIdentifier, StreamableStatFetchDto fetchDto)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, throwIfNotExist: true);
            DetachedCriteria criteria = DetachedCriteria.For<LevelStat>().CreateAlias("Level", "l")
                .Add(Restrictions.Eq("Build", build))
                .Add(Restrictions.In("l.Identifier", fetchDto.AssetIdentifiers));
            IList<LevelStat> stats = locator.FindAll<LevelStat>(criteria);
            List<LevelStatDto> dtos = new List<LevelStatDto>();

            foreach (LevelStat levelStat in stats)
            {
                LevelStatDto levelStatDto = new LevelStatDto();
                levelStatDto.IdentifierString = levelStat.Level.Identifier;
                // The row id is kept on the DTO because the second pass keys the DTOs by it to
                // attach batched results such as spawn points.
                levelStatDto.Id = levelStat.Id;
                CopySpecificStats(levelStat, levelStatDto, fetchDto.RequestedStats);

                if (fetchDto.RequestedStats.Contains(StreamableLevelStat.ImageBounds))
                {
                    // If either corner is missing, an empty bounding box is returned rather than
                    // null. The stored double coordinates are narrowed to float.
                    BoundingBox2f boundingBox = new BoundingBox2f();
                    if (levelStat.LowerLeft != null && levelStat.UpperRight != null)
                    {
                        boundingBox.Min = new Vector2f((float)levelStat.LowerLeft.X, (float)levelStat.LowerLeft.Y);
                        boundingBox.Max = new Vector2f((float)levelStat.UpperRight.X, (float)levelStat.UpperRight.Y);
                    }
                    levelStatDto.ImageBounds = boundingBox;
                }
                if (fetchDto.RequestedStats.Contains(StreamableLevelStat.BackgroundImage))
                {
                    levelStatDto.ImageData = levelStat.BackgroundImage.ImageData;
                }
                dtos.Add(levelStatDto);
            }

            // Handle the stats that require a little bit of extra work.
            IDictionary<StreamableStat, PropertyInfo> lookup = StreamableStatUtils.GetPropertyInfoLookup(typeof(LevelStat));
            // This second pass runs after every DTO exists, so a stat that needs extra queries can
            // be loaded for all rows at once instead of per level. A stat goes on only if it
            // appears in the LevelStat property lookup and is flagged as needing processing from
            // database to DTO.
            foreach (StreamableStat stat in fetchDto.RequestedStats)
            {
                if (!lookup.ContainsKey(stat) || !stat.DbToDtoRequiresProcessing)
                    continue;
                ProcessComplexLevelStats(locator, dtos, stat);
            }

            return dtos;
        }

        /// <summary>
        /// Builds an id-to-DTO map shared by the per-stat handlers. Only SpawnPoints has a handler;
        /// any other stat that reaches here is ignored.
        /// </summary>
        private void ProcessComplexLevelStats(IRepositoryLocator locator, IList<LevelStatDto> dtos, StreamableStat stat)
        {
            IDictionary<Int64, LevelStatDto> dtoLookup = dtos.ToDictionary(item => item.Id);
            if (stat == StreamableLevelStat.SpawnPoints)
            {
                ProcessLevelSpawnPointStats(locator, dtoLookup);
            }
        }

        private void ProcessLevelSpawnPointStats(IRepositoryLocator locator, IDictionary<Int64, LevelStatDto> dtoLookup)
        {
            // Every DTO gets an empty list first, so a level with no spawn points returns an empty
            // list rather than null.
            foreach (LevelStatDto dto in dtoLookup.Values)
            {
                dto.SpawnPoints = new List<SpawnPointStatDto>();
            }

            // A single query joins through the LevelStat alias and fetches spawn points for all
            // requested level stat ids at once.
            DetachedCriteria criteria = DetachedCriteria.For<SpawnPointStat>().CreateAlias("LevelStat", "ls")
                .Add(Restrictions.In("ls.Id", dtoLookup.Keys.ToList()));
            IList<SpawnPointStat> spawnPointStats = locator.FindAll<SpawnPointStat>(criteria);
            foreach (SpawnPointStat spawnPointStat in spawnPointStats)
            {
                if (dtoLookup.ContainsKey(spawnPointStat.LevelStat.Id))
                {
                    LevelStatDto levelStatDto = dtoLookup[spawnPointStat.LevelStat.Id];
                    SpawnPointStatDto spawnPointStatDto = Mapper.Map<SpawnPointStat, SpawnPointStatDto>(spawnPointStat);
                    // The position is converted from the stored double coordinates to a float
                    // vector.
                    spawnPointStatDto.Position = new Vector3f((float)spawnPointStat.Position.X, (float)spawnPointStat.Position.Y, (float)spawnPointStat.Position.Z);
                    // A null availability mode stays null on the DTO; otherwise its value is
                    // copied.
                    spawnPointStatDto.AvailabilityMode = spawnPointStat.AvailabilityMode == null ? (SpawnPointAvailableModes?)null : spawnPointStat.AvailabilityMode.Value;
                    levelStatDto.SpawnPoints.Add(spawnPointStatDto);
                }
            }
        }

        /// <summary>
        /// Rebuilds the hierarchy for one build and level. Node stats with no parent area (the
        /// roots) are deleted first, then every node in the bundle is saved as new, so repeated
        /// calls replace the tree rather than add to it.
        /// </summary>
        private void CreateMapHierarchyCommand(IRepositoryLocator locator, String buildIdentifier, String levelHash, MapHierarchyBundleDto hierarchyBundle)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, throwIfNotExist: true);
            Level level = GetAssetByIdentifier<Level>(locator, levelHash, throwIfNotExist: true);
            DetachedCriteria criteria = DetachedCriteria.For<MapNodeStatBase>()
                .Add(Restrictions.Eq("Build", build))
                .Add(Restrictions.Eq("Level", level))
                .Add(Restrictions.Eq("ParentAreaStat", null));
            IEnumerable<MapNodeStatBase> existingNodeStats = locator.FindAll<MapNodeStatBase>(criteria);
            if (existingNodeStats.Any())
            {
                foreach (MapNodeStatBase existing in existingNodeStats)
                {
                    locator.Delete(existing);
                }
            }

            // The concrete type produced by the mapper picks the branch. A node that is neither a
            // section nor an area is mapped but never saved, and its children are not visited.
            foreach (BasicMapNodeStatBaseDto dto in hierarchyBundle.ChildNodes)
            {
                MapNodeStatBase nodeStat = Mapper.Map<BasicMapNodeStatBaseDto, MapNodeStatBase>(dto);
                nodeStat.Build = build;
                nodeStat.Level = level;
                nodeStat.ParentAreaStat = null;

                if (nodeStat is MapSectionStat)
                {
                    MapSectionStat sectionStat = (MapSectionStat)nodeStat;
                    sectionStat.MapSection = GetAssetByIdentifier<MapSection>(locator, dto.IdentifierString, throwIfNotExist: true);
                    BasicMapSectionStatDto ssDto = (BasicMapSectionStatDto)dto;
                    if (ssDto.VectorMapPoints != null && ssDto.VectorMapPoints.Any())
                    {
                        // The first point is appended again to close the ring. For example, (0,0),
                        // (4,0), (4,3) becomes (0,0), (4,0), (4,3), (0,0), which a LinearRing
                        // requires. A null or empty point list leaves VectorMapPoints unset.
                        IList<Coordinate> coordinates = ssDto.VectorMapPoints.Select(item => new Coordinate(item.X, item.Y)).ToList();
                        coordinates.Add(new Coordinate(ssDto.VectorMapPoints[0].X, ssDto.VectorMapPoints[0].Y));
                        sectionStat.VectorMapPoints = new Polygon(new LinearRing(coordinates.ToArray()));
                    }
                    locator.SaveOrUpdate(nodeStat);
                }
                else if (nodeStat is MapAreaStat)
                {
                    MapAreaStat areaStat = (MapAreaStat)nodeStat;
                    areaStat.MapArea = GetAssetByIdentifier<MapArea>(locator, dto.IdentifierString, throwIfNotExist: true);
                    // The area is saved before its children are added, so every child receives a
                    // parent that has already been passed to SaveOrUpdate.
                    locator.SaveOrUpdate(nodeStat);
                    AddMapAreaChildren(locator, build, level, areaStat, (BasicMapAreaStatDto)dto);
                }
            }
        }

        /// <summary>
        /// Depth-first recursion that mirrors the top-level loop in CreateMapHierarchyCommand,
        /// except that each node's ParentAreaStat is set to the enclosing area. A change to one
        /// loop normally needs the same change in the other.
        /// </summary>
        private void AddMapAreaChildren(IRepositoryLocator locator, Build build, Level level, MapAreaStat parentArea, BasicMapAreaStatDto dto)
        {
            foreach (BasicMapNodeStatBaseDto childDto in dto.ChildNodes)
            {
                MapNodeStatBase nodeStat = Mapper.Map<BasicMapNodeStatBaseDto, MapNodeStatBase>(childDto);
                nodeStat.Build = build;
                nodeStat.Level = level;
                nodeStat.ParentAreaStat = parentArea;

                if (nodeStat is MapSectionStat)
                {
                    MapSectionStat sectionStat = (MapSectionStat)nodeStat;
                    sectionStat.MapSection = GetAssetByIdentifier<MapSection>(locator, childDto.IdentifierString, throwIfNotExist: true);
                    BasicMapSectionStatDto ssDto = (BasicMapSectionStatDto)childDto;
                    if (ssDto.VectorMapPoints != null && ssDto.VectorMapPoints.Any())
                    {
                        IList<Coordinate> coordinates = ssDto.VectorMapPoints.Select(item => new Coordinate(item.X, item.Y)).ToList();
                        coordinates.Add(new Coordinate(ssDto.VectorMapPoints[0].X, ssDto.VectorMapPoints[0].Y));
                        sectionStat.VectorMapPoints = new Polygon(new LinearRing(coordinates.ToArray()));
                    }
                    locator.SaveOrUpdate(nodeStat);
                }
                else if (nodeStat is MapAreaStat)
                {
                    MapAreaStat areaStat = (MapAreaStat)nodeStat;
                    areaStat.MapArea = GetAssetByIdentifier<MapArea>(locator, childDto.IdentifierString, throwIfNotExist: true);
                    locator.SaveOrUpdate(nodeStat);
                    AddMapAreaChildren(locator, build, level, areaStat, (BasicMapAreaStatDto)childDto);
                }
            }
        }

        /// <summary>
        /// Updates an existing area stat in place. The stat must already have been created by
        /// CreateMapHierarchyCommand; if it is missing, the caller gets a BadRequest fault carrying
        /// a message that points to that step.
        /// </summary>
        private void UpdateMapAreaStatCommand(IRepositoryLocator locator, String buildIdentifier, String levelHash, String mapAreaHash, MapAreaStatBundleDto mapAreaStatBundle)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, throwIfNotExist: true);
            Level level = GetAssetByIdentifier<Level>(locator, levelHash, throwIfNotExist: true);
            MapArea mapArea = GetAssetByIdentifier<MapArea>(locator, mapAreaHash, throwIfNotExist: true);
            DetachedCriteria mapAreaCriteria = DetachedCriteria.For<MapAreaStat>();
            mapAreaCriteria.Add(Restrictions.Eq("Build", build));
            mapAreaCriteria.Add(Restrictions.Eq("Level", level));
            mapAreaCriteria.Add(Restrictions.Eq("MapArea", mapArea));
            MapAreaStat mapAreaStat = locator.FindFirst<MapAreaStat>(mapAreaCriteria);
            if (mapAreaStat == null)
            {
                String message = String.Format("Map area stat for build '{0}', level '{1}' and map area '{2}' doesn't yet exist.  Has the map hierarchy been created?", build.Identifier, level.Name, mapArea.Name);
                throw new WebFaultException<String>(message, System.Net.HttpStatusCode.BadRequest);
            }

            // The bundle's values are applied to the loaded entity, which is then saved; no new
            // row is created here.
            mapAreaStat.Update(mapAreaStatBundle);
            locator.Save(mapAreaStat);
        }

        private void UpdateMapSectionStatCommand(IRepositoryLocator locator, String buildIdentifier, String levelHash, String mapSectionHash, MapSectionStatBundleDto mapSectionStatBundle)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, throwIfNotExist: true);
            Level level = GetAssetByIdentifier<Level>(locator, levelHash, throwIfNotExist: true);
            MapSection mapSection = GetAssetByIdentifier<MapSection>(locator, mapSectionHash, throwIfNotExist: true);
            // The lookup returns null when the hierarchy has no stat for this build, level and
            // section, which produces the BadRequest fault below.
            MapSectionStat mapSectionStat = GetMapSectionStat(locator, build, level, mapSection);
            if (mapSectionStat == null)
            {
                String message = String.Format("Map section stat for build '{0}', level '{1}' and map section '{2}' doesn't yet exist.  Has the map hierarchy been created?", build.Identifier, level.Name, mapSection.Name);
                throw new WebFaultException<String>(message, System.Net.HttpStatusCode.BadRequest);
            }

            // After the scalar values are updated, the platform and aggregate collections are
            // rebuilt from the bundle and assigned as new lists, replacing the entity's previous
            // collections rather than adding to them.
            mapSectionStat.Update(mapSectionStatBundle);
            
            // Process platform stats
            IList<MapSectionPlatformStat> platformStats = new List<MapSectionPlatformStat>();
            // One row is made per platform and file type pair. For example, 2 platforms with 3
            // file-type sizes each give 6 rows. The platform reference is looked up once per
            // platform and shared by that platform's rows.
            foreach (MapSectionPlatformStatDto dto in mapSectionStatBundle.PlatformStats)
            {
                EnumReference<LORVIVIO.Platform.Platform> platform = GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(locator, dto.Platform.Value);
                foreach (MapSectionMemoryStatDto fileTypeSize in dto.FileTypeSizes)
                {
                    MapSectionPlatformStat platformStat = new MapSectionPlatformStat();
                    platformStat.Platform = platform;
                    platformStat.FileType = GetEnumReferenceByValue<FileType>(locator, fileTypeSize.FileType.Value);
                    platformStat.MapSectionStat = mapSectionStat;
                    platformStat.PhysicalSize = fileTypeSize.MemorySat.PhysicalSize;
                    platformStat.VirtualSize = fileTypeSize.MemorySat.VirtualSize;
                    platformStats.Add(platformStat);
                }
            }
            mapSectionStat.MapSectionPlatformStats = platformStats;

            // Process aggregate stats
            IList<MapSectionAggregateStat> aggregateStats = new List<MapSectionAggregateStat>();
            foreach (MapSectionAggregateStatDto dto in mapSectionStatBundle.AggregatedStats)
            {
                // The enum references are resolved by value before mapping and assigned after it,
                // so they override whatever the mapper set on the aggregate.
                EnumReference<StatLodLevel> lodLevel = GetEnumReferenceByValue<StatLodLevel>(locator, dto.LodLevel);
                EnumReference<StatGroup> group = GetEnumReferenceByValue<StatGroup>(locator, dto.Group);
                EnumReference<StatEntityType> entityType = GetEnumReferenceByValue<StatEntityType>(locator, dto.EntityType);

                MapSectionAggregateStat aggregateStat = Mapper.Map<MapSectionAggregateStatDto, MapSectionAggregateStat>(dto);
                aggregateStat.MapSectionStat = mapSectionStat;
                aggregateStat.LodLevel = lodLevel;
                aggregateStat.Group = group;
                aggregateStat.EntityType = entityType;
                // One collision entry is created per DTO entry, each holding a back-reference to
                // its aggregate, in the DTO's order.
                aggregateStat.CollisionTypePolygonCounts = new List<CollisionPolyStat<MapSectionAggregateStat>>();
                foreach (CollisionPolyStatDto collisionDto in dto.CollisionTypePolygonCounts)
                {
                    aggregateStat.CollisionTypePolygonCounts.Add(new CollisionPolyStat<MapSectionAggregateStat>(aggregateStat, collisionDto.CollisionFlags, collisionDto.PolygonCount));
                }
                aggregateStats.Add(aggregateStat);
            }
            mapSectionStat.AggregatedStats = aggregateStats;
            locator.Save(mapSectionStat);
        }

        /// <summary>
        /// Finds the section stat for the build, level and section triple; callers treat a null
        /// result as not found.
        /// </summary>
        private MapSectionStat GetMapSectionStat(IRepositoryLocator locator, Build build, Level level, MapSection section)
        {
            DetachedCriteria criteria = DetachedCriteria.For<MapSectionStat>();
            criteria.Add(Restrictions.Eq("Build", build));
            criteria.Add(Restrictions.Eq("Level", level));
            criteria.Add(Restrictions.Eq("MapSection", section));
            return locator.FindFirst<MapSectionStat>(criteria);
        }
        #endregion
    } // BuildService
}
