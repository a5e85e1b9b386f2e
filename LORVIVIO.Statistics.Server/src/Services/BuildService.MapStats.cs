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
using NHibernate.SqlCommand;
using NHibernate.Transform;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Domain.NHibernate;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Platform;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Implements the <see cref="IBuildService"/> contract.
    /// </summary>
    public partial class BuildService :
        GameAssetServiceBase<Build, Common.Dto.GameAssets.BuildDto, Common.Dto.GameAssets.BuildDtos>,
        IBuildService
    {

        #region Private Methods
        /// <summary>
        /// Creates a new car generator stat.
        /// </summary>
        /// <param name="locator">
        /// The repository locator that points to the db to use.
        /// </param>
        /// <param name="buildIdentifier">
        /// The identifier for the build that this car generator stat is for.
        /// </param>
        /// <param name="levelHash">
        /// The identifier for the level that this car generator stat is for.
        /// </param>
        /// <param name="mapSectionHash">
        /// The identifier for the mapsection that this car generator stat is for.
        /// </param>
        /// <param name="carGenDto">
        /// The dto that represents the new stat.
        /// </param>
        private void CreateCarGenStatCommand(
            IRepositoryLocator locator, 
            string buildIdentifier, 
            string levelHash, 
            string mapSectionHash, 
            CarGenStatDto carGenDto)
        {
            // Each lookup passes true, which is the same flag every command here uses for a
            // required asset before any stat query runs.
            Build build =
                GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level =
                GetAssetByIdentifier<Level>(locator, levelHash, true);
            MapSection section =
                GetAssetByIdentifier<MapSection>(locator, mapSectionHash, true);

            // A car generator stat can only hang off an existing MapSectionStat, so the map
            // hierarchy for this build and level has to be created before car generators are
            // recorded.
            DetachedCriteria crit = DetachedCriteria.For<MapSectionStat>();
            crit.Add(Restrictions.Eq("Build", build));
            crit.Add(Restrictions.Eq("Level", level));
            crit.Add(Restrictions.Eq("MapSection", section));
            MapSectionStat mapSectionStat = locator.FindFirst<MapSectionStat>(crit);
            if (mapSectionStat == null)
            {
                throw new WebFaultException<string>(
                    String.Format("Map section stat for build '{0}', level '{1}' and map section '{2}' doesn't yet exist.  Has the map hierarchy been created?",
                    build.Identifier,
                    level.Name,
                    section.Name),
                    HttpStatusCode.BadRequest);
            }
            // Position is set by hand below, so the mapping is expected to leave it unset; a DTO
            // without a position leaves it at whatever the mapping produced.
            CarGenStat stat = Mapper.Map<CarGenStatDto, CarGenStat>(carGenDto);
            if (carGenDto.Position != null)
            {
                // Decimal or float DTO coordinates are widened to double for the NetTopologySuite
                // point, keeping Z as well as X and Y.
                stat.Position = new Point(
                    new Coordinate(
                        (double)carGenDto.Position.X, 
                        (double)carGenDto.Position.Y, 
                        (double)carGenDto.Position.Z));
            }
            stat.MapSectionStat = mapSectionStat;
            locator.Save<CarGenStat>(stat);
        }

        /// <summary>
        /// Creates a spawn point stat from the specified data transfer object.
        /// </summary>
        /// <param name="locator">
        /// The repository locator that points to the db to use.
        /// </param>
        /// <param name="buildIdentifier">
        /// The identifier for the build that this spawn point stat is for.
        /// </param>
        /// <param name="levelHash">
        /// The identifier for the level that this spawn point stat is for.
        /// </param>
        /// <param name="dto">
        /// The dto that represents the new stat.
        /// </param>
        private void CreateSpawnPointStatCommand(
            IRepositoryLocator locator,
            string buildIdentifier,
            string levelHash,
            SpawnPointStatDto dto)
        {
            // At least one of the two identifiers is required; when both are given the archetype
            // wins and the level identifier is ignored.
            if (dto.ArchetypeIdentifier == null && dto.LevelIdentifier == null)
            {
                throw new WebFaultException<string>(
                    "Neither the archetype nor level identifier was provided when attempting to create a spawn point stat.",
                    HttpStatusCode.BadRequest);
            }

            Build build =
                GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            LevelStat levelStat = null;
            ArchetypeStat archetypeStat = null;
            if (dto.ArchetypeIdentifier != null)
            {
                Archetype archetype =
                    GetAssetByIdentifier<Archetype>(locator, dto.ArchetypeIdentifier, true);

                DetachedCriteria crit = DetachedCriteria.For<ArchetypeStat>();
                crit.Add(Restrictions.Eq("Build", build));
                crit.Add(Restrictions.Eq("Archetype", archetype));
                archetypeStat = locator.FindFirst<ArchetypeStat>(crit);
                if (archetypeStat == null)
                {
                    throw new WebFaultException<string>(
                        String.Format("Archetype stat for build '{0}' and archetype '{1}' doesn't yet exist.  Have the archetype stats been populated?",
                        build.Identifier,
                        archetype.Name),
                        HttpStatusCode.BadRequest);
                }
            }
            else if (dto.LevelIdentifier != null)
            {
                // The level is looked up from the levelHash route argument, not from
                // dto.LevelIdentifier; the DTO field only decides which branch runs.
                Level level =
                    GetAssetByIdentifier<Level>(locator, levelHash, true);

                DetachedCriteria crit = DetachedCriteria.For<LevelStat>();
                crit.Add(Restrictions.Eq("Build", build));
                crit.Add(Restrictions.Eq("Level", level));
                levelStat = locator.FindFirst<LevelStat>(crit);
                if (levelStat == null)
                {
                    throw new WebFaultException<string>(
                        String.Format("Level stat for build '{0}' and level '{1}' doesn't yet exist.  Have the level stats been populated?",
                        build.Identifier,
                        level.Name),
                        HttpStatusCode.BadRequest);
                }
            }
            
            // The stat is linked to exactly one of ArchetypeStat or LevelStat; the other stays
            // null.
            SpawnPointStat stat = Mapper.Map<SpawnPointStatDto, SpawnPointStat>(dto);
            stat.ArchetypeStat = archetypeStat;
            stat.LevelStat = levelStat;
            
            if (dto.Position != null)
            {
                stat.Position = new Point(
                    new Coordinate(
                        (double)dto.Position.X,
                        (double)dto.Position.Y,
                        (double)dto.Position.Z));
            }
            // AvailabilityMode is optional; when present it is resolved to the stored enum
            // reference row, so a value with no matching row depends on how
            // GetEnumReferenceByValue handles it.
            if (dto.AvailabilityMode != null)
            {
                stat.AvailabilityMode = GetEnumReferenceByValue<SpawnPointAvailableModes>(
                    locator, dto.AvailabilityMode.Value);
            }
            locator.Save<SpawnPointStat>(stat);
        }

        /// <summary>
        /// Retrieves a new MapHierarchyBundleDTO that represents the map hierarchy for
        /// the specified build and level.
        /// </summary>
        /// <param name="locator">
        /// The repository locator that points to the db to use.
        /// </param>
        /// <param name="buildIdentifier">
        /// The identifier for the build that the stats should be retrieved on.
        /// </param>
        /// <param name="levelHash">
        /// The identifier for the level that the stats should be retrieved on.
        /// </param>
        /// <returns>
        /// A new MapHierarchyBundleDTO that represents the map hierarchy for
        /// the specified build and level.
        /// </returns>
        private MapHierarchyBundleDto GetMapHierarchyCommand(
            IRepositoryLocator locator,
            string buildIdentifier,
            string levelHash)
        {
            Build build =
                GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level =
                GetAssetByIdentifier<Level>(locator, levelHash, true);
            DetachedCriteria areasCrit = DetachedCriteria.For<MapAreaStat>();
            areasCrit.CreateAlias("MapArea", "ma");
            // A left outer join is needed so that top-level areas with no parent still come back,
            // with ParentId null, instead of being filtered out by an inner join.
            areasCrit.CreateAlias("ParentAreaStat", "pas", JoinType.LeftOuterJoin);
            areasCrit.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("ma.Name"), "Name")
                .Add(Projections.Property("ma.Identifier"), "IdentifierString")
                .Add(Projections.Property("Id"), "Id")
                .Add(Projections.Property("pas.Id"), "ParentId"));
            areasCrit.Add(Restrictions.Eq("Build", build));
            areasCrit.Add(Restrictions.Eq("Level", level));
            // AliasToBean sets properties by the projection aliases, so each alias above must
            // match a settable property on BasicMapAreaStatDto exactly.
            areasCrit.SetResultTransformer(Transformers.AliasToBean(typeof(BasicMapAreaStatDto)));
            IList<BasicMapAreaStatDto> mapAreaDtos =
                locator.FindAll<MapAreaStat, BasicMapAreaStatDto>(areasCrit);

            DetachedCriteria sectionsCrit = DetachedCriteria.For<MapSectionStat>();
            sectionsCrit.SetFetchMode("MapSection", FetchMode.Eager);
            sectionsCrit.Add(Restrictions.Eq("Build", build));
            sectionsCrit.Add(Restrictions.Eq("Level", level));
            IList<MapSectionStat> mapSectionStats = locator.FindAll<MapSectionStat>(sectionsCrit);
            IList<BasicMapSectionStatDto> mapSectionDtos =
                new List<BasicMapSectionStatDto>();
            foreach (MapSectionStat item in mapSectionStats)
            {
                BasicMapSectionStatDto dto = 
                    Mapper.Map<MapSectionStat, BasicMapSectionStatDto>(item);
                // ParentAreaStat is read off the loaded entity, so reading its Id may go through a
                // lazy proxy rather than the eager fetch set on MapSection.
                dto.ParentId = 
                    item.ParentAreaStat != null ? (long?)item.ParentAreaStat.Id : (long?)null;

                // The entire polygon (including the last point, which is a duplicate of the 
                // start point) is returned.  If a coordinate is ever added to the end, that 
                // coordinate and the first coordinate will both be equal to that coordinate,
                // meaning that those first two coordinates will end up creating a collinear
                // set of two points.  The last point is also thus removed from the list, as
                // it is a duplicate.
                if (item.VectorMapPoints != null)
                {
                    // NetTopologySuite returns the shell as a closed ring, so the last coordinate
                    // repeats the first; a square therefore comes back as 5 points and is sent as
                    // 4.
                    dto.VectorMapPoints = item.VectorMapPoints.Shell.Coordinates
                        .Select(coord => new Vector2f((float)coord.X, (float)coord.Y)).ToList();
                    // A ring with no coordinates would make RemoveAt(-1) throw, so the trim is
                    // skipped for an empty list.
                    if (dto.VectorMapPoints.Any())
                    {
                        dto.VectorMapPoints.RemoveAt(dto.VectorMapPoints.Count - 1);
                    }
                }
                else
                {
                    // Sections without a stored polygon still get an empty list rather than null,
                    // so callers can enumerate VectorMapPoints without a null check.
                    dto.VectorMapPoints = new List<Vector2f>();
                }
                mapSectionDtos.Add(dto);
            }
            // The returned root holds only top-level areas and sections; everything else is
            // reachable only through its parent's ChildNodes.
            MapHierarchyBundleDto level1 = new MapHierarchyBundleDto();
            level1.ChildNodes.AddRange(mapAreaDtos.Where(item => item.ParentId == null));
            level1.ChildNodes.AddRange(mapSectionDtos.Where(item => item.ParentId == null));
            // ToDictionary throws on a duplicate Id, so this relies on each MapAreaStat row being
            // projected once; the left outer join to the parent adds at most one row per area.
            Dictionary<long, BasicMapAreaStatDto> areaDtoDict =
                mapAreaDtos.ToDictionary(item => item.Id);
            // Children are attached by reference to DTOs already placed in the tree, so the order
            // of attachment does not matter and any nesting depth is built in one pass.
            foreach (BasicMapAreaStatDto item in mapAreaDtos.Where(item => item.ParentId != null))
            {
                // An area whose parent is not among this build and level's areas is dropped
                // silently; it is neither attached anywhere nor promoted to the top level.
                if (areaDtoDict.ContainsKey(item.ParentId.Value))
                {
                    areaDtoDict[item.ParentId.Value].ChildNodes.Add(item);
                }
            }
            foreach (BasicMapSectionStatDto item in mapSectionDtos.Where(item => item.ParentId != null))
            {
                if (areaDtoDict.ContainsKey(item.ParentId.Value))
                {
                    areaDtoDict[item.ParentId.Value].ChildNodes.Add(item);
                }
            }
            return level1;
        }

        /// <summary>
        /// Retrieves a list of map section stat DTOs for the specified build and level.
        /// </summary>
        /// <param name="locator">
        /// The repository locator that points to the db to use.
        /// </param>
        /// <param name="buildIdentifier">
        /// The identifier for the build that the stats should be retrieved on.
        /// </param>
        /// <param name="levelHash">
        /// The identifier for the level that the stats should be retrieved on.
        /// </param>
        /// <param name="fetchDto">
        /// The Dto that specifies what map section stats get fetched from the db.
        /// </param>
        /// <returns>
        /// A list of map section statistic Dtos that are for the map sections in the
        /// specified Build and Level that are passed in.
        /// </returns>
        private List<MapSectionStatDto> GetMultipleMapSectionStatsCommand(
            IRepositoryLocator locator,
            string buildIdentifier,
            string levelHash,
            StreamableStatFetchDto fetchDto)
        {
            Build build =
                GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level =
                GetAssetByIdentifier<Level>(locator, levelHash, true);

            // The projection holds only the requested simple stats; the identifier and Id aliases
            // are added afterwards because every DTO needs them to be matched up later.
            ProjectionList projections = CreateProjectionListFromRequestedStats(
                typeof(MapSectionStat), typeof(MapSectionStatDto), fetchDto.RequestedStats);
            projections = projections
                .Add(Projections.Property("section.Identifier"), "IdentifierString")
                .Add(Projections.Property("Id"), "Id");

            DetachedCriteria crit = DetachedCriteria.For<MapSectionStat>();
            crit.CreateAlias("MapSection", "section");
            crit.SetProjection(projections);
            crit.Add(Restrictions.Eq("Build", build));
            crit.Add(Restrictions.Eq("Level", level));
            // Only sections whose identifiers are listed are returned, and identifiers with no
            // stat for this build and level simply give no entry.
            crit.Add(Restrictions.In("section.Identifier", fetchDto.AssetIdentifiers));
            crit.SetResultTransformer(Transformers.AliasToBean(typeof(MapSectionStatDto)));
            IList<MapSectionStatDto> dtos =
                locator.FindAll<MapSectionStat, MapSectionStatDto>(crit);

            IDictionary<StreamableStat, System.Reflection.PropertyInfo> complexStatLookup =
                StreamableStatUtils.GetPropertyInfoLookup(typeof(MapSectionStat));
            // Stats whose database form differs from their DTO form cannot be projected directly
            // and are filled in by a second pass over the already loaded DTOs.
            foreach (StreamableStat item in fetchDto.RequestedStats)
            {
                if (complexStatLookup.ContainsKey(item) && item.DbToDtoRequiresProcessing)
                {
                    ProcessComplexMapSectionStat(locator, dtos, item);
                }
            }

            // The order of the result follows the query, not the order of AssetIdentifiers.
            return dtos.ToList();
        }

        /// <summary>
        /// Retrieves a list of archetype stat DTOs for the specified build and level.
        /// </summary>
        /// <param name="locator">
        /// The repository locator that points to the db to use.
        /// </param>
        /// <param name="buildIdentifier">
        /// The identifier for the build that the stats should be retrieved on.
        /// </param>
        /// <param name="levelHash">
        /// The identifier for the level that the stats should be retrieved on.
        /// </param>
        /// <param name="fetchDto">
        /// The Dto that specifies what archetype stats get fetched from the db.
        /// </param>
        /// <returns>
        /// A list of archetype statistic Dtos that are for the archetypes in the
        /// specified Build and Level that are passed in.
        /// </returns>
        private List<ArchetypeStatDto> GetMultipleArchetypeStatsCommand(
            IRepositoryLocator locator,
            string buildIdentifier,
            string levelHash,
            StreamableStatFetchDto fetchDto)
        {
            Build build =
                GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level =
                GetAssetByIdentifier<Level>(locator, levelHash, true);

            DetachedCriteria crit = DetachedCriteria.For<ArchetypeStat>();
            crit.CreateAlias("Archetype", "arch");
            // The level is matched through the stat's map section stat, and the inner join drops
            // archetype stats that have no MapSectionStat.
            crit.CreateAlias("MapSectionStat", "mss");
            crit.Add(Restrictions.Eq("Build", build));
            crit.Add(Restrictions.Eq("mss.Level", level));
            crit.Add(Restrictions.In("arch.Identifier", fetchDto.AssetIdentifiers));
            IList<ArchetypeStat> stats = locator.FindAll<ArchetypeStat>(crit);

            List<ArchetypeStatDto> dtos = new List<ArchetypeStatDto>();
            foreach (ArchetypeStat item in stats)
            {
                MapArchetypeStatDto dto;
                // Each concrete stat subclass needs its own DTO type; adding a new archetype stat
                // subclass without a branch here makes the whole request fail.
                if (item is DrawableArchetypeStat)
                {
                    dto = new DrawableArchetypeStatDto();
                }
                else if (item is FragmentArchetypeStat)
                {
                    dto = new FragmentArchetypeStatDto();
                }
                else if (item is InteriorArchetypeStat)
                {
                    dto = new InteriorArchetypeStatDto();
                }
                else if (item is StatedAnimArchetypeStat)
                {
                    dto = new StatedAnimArchetypeStatDto();
                }
                else
                {
                    throw new ArgumentException("Unknown type encountered while retrieving archetype stats.");
                }
                // Id is copied so the complex stat pass below can match DTOs back to their
                // database rows.
                dto.Id = item.Id;
                dto.IdentifierString = item.Archetype.Identifier;
                CopySpecificStats<ArchetypeStat, MapArchetypeStatDto>(
                    item, dto, fetchDto.RequestedStats);
                // The bounding box is stored as two points and converted here to single precision,
                // so values beyond float range or precision are rounded.
                if (fetchDto.RequestedStats.Contains(StreamableMapArchetypeStat.BoundingBox))
                {
                    Vector3f minVector = new Vector3f(
                        (float)item.BoundingBoxMin.X,
                        (float)item.BoundingBoxMin.Y,
                        (float)item.BoundingBoxMin.Z);
                    Vector3f maxVector = new Vector3f(
                        (float)item.BoundingBoxMax.X,
                        (float)item.BoundingBoxMax.Y,
                        (float)item.BoundingBoxMax.Z);
                    dto.BoundingBox = new BoundingBox3f(minVector, maxVector);
                }
                dtos.Add(dto);
            }

            // This lookup is built from the archetype entity properties, so only stats present
            // there get the extra processing pass.
            IDictionary<StreamableStat, System.Reflection.PropertyInfo> complexStatLookup =
                CreateArchetypeDbPropertyInfoLookup();
            foreach (StreamableStat item in fetchDto.RequestedStats)
            {
                if (complexStatLookup.ContainsKey(item) && item.DbToDtoRequiresProcessing)
                {
                    ProcessComplexArchetypeStats(locator, dtos, item);
                }
            }

            return dtos;
        }
        
        /// <summary>
        /// Retrieves a list of entity stat DTOs for the specified build and level.
        /// </summary>
        private List<EntityStatDto> GetMultipleEntityStatsCommand(
            IRepositoryLocator locator,
            string buildIdentifier,
            string levelHash,
            StreamableStatFetchDto fetchDto)
        {
            Build build =
                GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level =
                GetAssetByIdentifier<Level>(locator, levelHash, true);

            DetachedCriteria crit = DetachedCriteria.For<EntityStat>();
            crit.CreateAlias("Entity", "ent");
            // As for archetypes, the level filter goes through MapSectionStat, so entity stats
            // without one are never returned.
            crit.CreateAlias("MapSectionStat", "mss");
            crit.Add(Restrictions.Eq("Build", build));
            crit.Add(Restrictions.Eq("mss.Level", level));
            crit.Add(Restrictions.In("ent.Identifier", fetchDto.AssetIdentifiers));
            IList<EntityStat> stats = locator.FindAll<EntityStat>(crit);

            List<EntityStatDto> dtos = new List<EntityStatDto>();
            foreach (EntityStat item in stats)
            {
                EntityStatDto dto = new EntityStatDto();
                dto.IdentifierString = item.Entity.Identifier;
                CopySpecificStats<EntityStat, EntityStatDto>(
                    item, dto, fetchDto.RequestedStats);
                // Complex entity stats are handled per item from the loaded entity rather than by
                // a later query over all DTOs.
                ProcessComplexEntityStats(item, dto,
                    fetchDto.RequestedStats);
                dtos.Add(dto);
            }

            return dtos;
        }
        #endregion // Private Methods
    } // BuildService
} // LORVIVIO.Statistics.Server.Services
