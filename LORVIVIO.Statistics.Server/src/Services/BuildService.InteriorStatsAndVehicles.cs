/*
 * Fills in the child statistics of interior, stated-anim and room stat DTOs, and answers vehicle
 * lookups for a build. Each Process method takes DTOs keyed by their stat id, first gives every
 * DTO a fresh empty list, then runs one NHibernate projection query restricted to those ids, and
 * files each returned row under its parent DTO. Because the lists are reset first, a DTO with no
 * matching rows ends with an empty list rather than a stale or null one. ProcessComplexRoomStats
 * builds the room lookup and picks one room Process method per requested stat. The vehicle
 * commands resolve a build, and optionally a vehicle, by identifier, then read the VehicleStat
 * rows that link them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using AutoMapper;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using NHibernate.Transform;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Base.Math;
using ShaderStatDto = LORVIVIO.Statistics.Common.Dto.GameAssetStats.ShaderStatDto;
using TextureStatDto = LORVIVIO.Statistics.Common.Dto.GameAssetStats.TextureStatDto;

namespace LORVIVIO.Statistics.Server.Services
{
    public partial class BuildService : GameAssetServiceBase<Build, BuildDto, BuildDtos>, IBuildService
    {
        #region Private Methods

        /// <summary>
        /// Attaches the name of each room that belongs to an interior stat, using one query for all
        /// interiors in the lookup.
        /// </summary>
        private void ProcessRoomStats(IRepositoryLocator locator, IDictionary<long, InteriorArchetypeStatDto> dtoLookup)
        {
            foreach (InteriorArchetypeStatDto item in dtoLookup.Values)
            {
                // Resetting here means repeated calls do not duplicate rooms, and interiors with
                // no rooms still get a non-null list.
                item.RoomStats = new List<BasicRoomStatDto>();
            }

            DetachedCriteria criteria = DetachedCriteria.For<RoomStat>();
            criteria.CreateAlias("Room", "r");
            // AliasToBean copies each projected column into the DTO property with the same name as
            // its alias, so these aliases must stay in step with BasicRoomStatDto's property
            // names.
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("r.Name"), "Name")
                .Add(Projections.Property("InteriorStat.Id"), "InteriorStatId"));
            // A single IN over every key replaces one query per interior.
            criteria.Add(Restrictions.In("InteriorStat.Id", dtoLookup.Keys.ToList()));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(BasicRoomStatDto)));
            IList<BasicRoomStatDto> roomStats = locator.FindAll<RoomStat, BasicRoomStatDto>(criteria);

            foreach (BasicRoomStatDto roomStat in roomStats)
            {
                // Any row whose interior id is not a key in the lookup is skipped.
                if (dtoLookup.ContainsKey(roomStat.InteriorStatId))
                {
                    InteriorArchetypeStatDto interior = dtoLookup[roomStat.InteriorStatId];
                    interior.RoomStats.Add(roomStat);
                }
            }
        }

        /// <summary>
        /// Attaches each portal of an interior, with the identifiers of the rooms on both sides,
        /// taken through the RoomStatA and RoomStatB joins.
        /// </summary>
        private void ProcessPortalStats(IRepositoryLocator locator, IDictionary<long, InteriorArchetypeStatDto> dtoLookup)
        {
            foreach (InteriorArchetypeStatDto item in dtoLookup.Values)
            {
                item.PortalStats = new List<PortalStatDto>();
            }

            DetachedCriteria criteria = DetachedCriteria.For<PortalStat>();
            // Each side needs its own pair of aliases, because the same Room mapping is joined
            // twice, once through each room stat.
            criteria.CreateAlias("RoomStatA", "rsa");
            criteria.CreateAlias("rsa.Room", "rsar");
            criteria.CreateAlias("RoomStatB", "rsb");
            criteria.CreateAlias("rsb.Room", "rsbr");
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("Name"), "Name")
                .Add(Projections.Property("rsar.Identifier"), "RoomAIdentifierString")
                .Add(Projections.Property("rsbr.Identifier"), "RoomBIdentifierString")
                .Add(Projections.Property("InteriorStat.Id"), "InteriorStatId"));
            criteria.Add(Restrictions.In("InteriorStat.Id", dtoLookup.Keys.ToList()));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(PortalStatDto)));
            IList<PortalStatDto> portalStats = locator.FindAll<RoomStat, PortalStatDto>(criteria);

            foreach (PortalStatDto portalStat in portalStats)
            {
                if (dtoLookup.ContainsKey(portalStat.InteriorStatId))
                {
                    InteriorArchetypeStatDto interior = dtoLookup[portalStat.InteriorStatId];
                    interior.PortalStats.Add(portalStat);
                }
            }
        }

        /// <summary>
        /// Collects the entities placed in each interior as name and archetype-name pairs, keyed by
        /// the entity stat's interior id.
        /// </summary>
        private void ProcessInteriorEntityStats(IRepositoryLocator locator, IDictionary<long, InteriorArchetypeStatDto> dtoLookup)
        {
            foreach (InteriorArchetypeStatDto item in dtoLookup.Values)
            {
                item.Entities = new List<BasicEntityStatDto>();
            }

            DetachedCriteria criteria = DetachedCriteria.For<EntityStat>();
            criteria.CreateAlias("Entity", "ent");
            // The archetype name is reached through two joins, entity stat to archetype stat to
            // archetype.
            criteria.CreateAlias("ArchetypeStat", "archs");
            criteria.CreateAlias("archs.Archetype", "arch");
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("ent.Name"), "Name")
                .Add(Projections.Property("arch.Name"), "ArchetypeName")
                .Add(Projections.Property("InteriorStat.Id"), "ReferencedStatId"));
            criteria.Add(Restrictions.In("InteriorStat.Id", dtoLookup.Keys.ToList()));
            // Rows go into EntityView and are then turned into BasicEntityStatDto below.
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(EntityView)));
            IList<EntityView> entities = locator.FindAll<EntityStat, EntityView>(criteria);

            foreach (EntityView entity in entities)
            {
                if (dtoLookup.ContainsKey(entity.ReferencedStatId))
                {
                    InteriorArchetypeStatDto interior = dtoLookup[entity.ReferencedStatId];
                    interior.Entities.Add(new BasicEntityStatDto(entity.Name, entity.ArchetypeName));
                }
            }
        }

        /// <summary>
        /// Lists the component archetypes of each stated-anim archetype stat, building a DTO
        /// subtype chosen by the archetype's class column.
        /// </summary>
        private void ProcessComponentArchetypeStats(
            IRepositoryLocator locator, IDictionary<long, StatedAnimArchetypeStatDto> dtoLookup)
        {
            foreach (StatedAnimArchetypeStatDto item in dtoLookup.Values)
            {
                item.ComponentArchetypeStats = new List<BasicArchetypeStatDto>();
            }

            DetachedCriteria criteria = DetachedCriteria.For<StatedAnimArchetypeStat>();
            // Joining the ComponentArchetypeStats collection yields one row per component, so a
            // stat with three components gives three rows sharing one ReferencedStatId.
            criteria.CreateAlias("ComponentArchetypeStats", "cas");
            criteria.CreateAlias("cas.Archetype", "arch");
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("arch.Name"), "Name")
                .Add(Projections.Property("arch.class"), "Type")
                .Add(Projections.Property("Id"), "ReferencedStatId"));
            criteria.Add(Restrictions.In("Id", dtoLookup.Keys.ToList()));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(ArchetypeView)));
            IList<ArchetypeView> archetypes =
                locator.FindAll<StatedAnimArchetypeStat, ArchetypeView>(criteria);

            foreach (ArchetypeView archetype in archetypes)
            {
                if (dtoLookup.ContainsKey(archetype.ReferencedStatId))
                {
                    StatedAnimArchetypeStatDto statedAnim = dtoLookup[archetype.ReferencedStatId];
                    // For example, a row with Type 'f' and Name "x" becomes
                    // BasicFragmentArchetypeStatDto("x"). Any Type other than 'd', 'f', 'i' or 'a'
                    // adds nothing.
                    if (archetype.Type == 'd')
                    {
                        statedAnim.ComponentArchetypeStats.Add(new BasicDrawableArchetypeStatDto(archetype.Name));
                    }
                    else if (archetype.Type == 'f')
                    {
                        statedAnim.ComponentArchetypeStats.Add(new BasicFragmentArchetypeStatDto(archetype.Name));
                    }
                    else if (archetype.Type == 'i')
                    {
                        statedAnim.ComponentArchetypeStats.Add(new BasicInteriorArchetypeStatDto(archetype.Name));
                    }
                    else if (archetype.Type == 'a')
                    {
                        statedAnim.ComponentArchetypeStats.Add(new BasicStatedAnimArchetypeStatDto(archetype.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the requested extra values from one loaded entity stat into its DTO; stats
        /// in the list that match none of these branches are ignored.
        /// </summary>
        private void ProcessComplexEntityStats(
            EntityStat entityStat, EntityStatDto entityDto, IList<StreamableStat> requestedStats)
        {
            foreach (StreamableStat stat in requestedStats)
            {
                if (stat == StreamableEntityStat.Position)
                {
                    // Location components are cast down to float to fit Vector3f.
                    entityDto.Position = new Vector3f(
                        (float)entityStat.Location.X,
                        (float)entityStat.Location.Y,
                        (float)entityStat.Location.Z);
                }
                else if (stat == StreamableEntityStat.BoundingBox)
                {
                    Vector3f min = new Vector3f(
                        (float)entityStat.BoundingBoxMin.X,
                        (float)entityStat.BoundingBoxMin.Y,
                        (float)entityStat.BoundingBoxMin.Z);
                    Vector3f max = new Vector3f(
                        (float)entityStat.BoundingBoxMax.X,
                        (float)entityStat.BoundingBoxMax.Y,
                        (float)entityStat.BoundingBoxMax.Z);
                    // The box is stored as the stat's min and max corners, converted to floats the
                    // same way as the position.
                    entityDto.BoundingBox = new BoundingBox3f(min, max);
                }
                else if (stat == StreamableEntityStat.LodLevel)
                {
                    // This requires LodLevel to hold a value whenever the LodLevel stat is
                    // requested.
                    entityDto.LodLevel = entityStat.LodLevel.Value;
                }
                else if (stat == StreamableEntityStat.LodParent && entityStat.LodParent != null)
                {
                    // Only the parent's entity name is filled in; its archetype name is passed as
                    // null.
                    entityDto.LodParent = new BasicEntityStatDto(entityStat.LodParent.Entity.Name, null);
                }
            }
        }

        /// <summary>
        /// Indexes the room DTOs by Id and runs the one Process method that matches the requested
        /// stat; other stat values change nothing.
        /// </summary>
        private void ProcessComplexRoomStats(
            IRepositoryLocator locator, IList<RoomStatDto> dtos, StreamableStat stat)
        {
            // ToDictionary throws on a repeated Id, so the room DTOs must have distinct Ids.
            IDictionary<long, RoomStatDto> lookup = dtos.ToDictionary(item => item.Id);
            if (stat == StreamableRoomStat.Shaders)
            {
                ProcessRoomShaderStats(locator, lookup);
            }
            else if (stat == StreamableRoomStat.TxdExportSizes)
            {
                ProcessRoomTxdExportSizeStats(locator, lookup);
            }
            else if (stat == StreamableRoomStat.CollisionTypePolygonCounts)
            {
                ProcessRoomCollisionPolyCountStats(locator, lookup);
            }
            else if (stat == StreamableRoomStat.Entities)
            {
                ProcessRoomEntityStats(locator, lookup);
            }
        }

        /// <summary>
        /// Loads the shaders of each room and then the textures of those shaders, in two queries;
        /// the texture pass needs the shader ids from the first pass.
        /// </summary>
        private void ProcessRoomShaderStats(
            IRepositoryLocator locator, IDictionary<long, RoomStatDto> dtoLookup)
        {
            foreach (RoomStatDto item in dtoLookup.Values)
            {
                item.ShaderStats = new List<ShaderStatDto>();
            }

            DetachedCriteria criteria = DetachedCriteria.For<ShaderStat>();
            criteria.CreateAlias("Shader", "s");
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("Id"), "Id")
                .Add(Projections.Property("s.Name"), "Name")
                .Add(Projections.Property("s.Identifier"), "IdentifierString")
                .Add(Projections.Property("GameAssetStatBase.Id"), "GameAssetStatId"));
            criteria.Add(Restrictions.In("GameAssetStatBase.Id", dtoLookup.Keys.ToList()));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(ShaderStatDto)));
            IList<ShaderStatDto> shaderStats = locator.FindAll<ShaderStat, ShaderStatDto>(criteria);

            foreach (ShaderStatDto shaderStat in shaderStats)
            {
                if (dtoLookup.ContainsKey(shaderStat.GameAssetStatId))
                {
                    RoomStatDto room = dtoLookup[shaderStat.GameAssetStatId];
                    room.ShaderStats.Add(shaderStat);
                }
            }

            // Flattens every room's shaders into one map keyed by shader stat Id; this relies on
            // each shader stat Id appearing only once across the rooms.
            IDictionary<long, ShaderStatDto> idLookup =
                dtoLookup.Values.SelectMany(item => item.ShaderStats).ToDictionary(shader => shader.Id);

            criteria = DetachedCriteria.For<TextureStat>();
            criteria.CreateAlias("Texture", "t");
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("ShaderStat.Id"), "ShaderStatId")
                .Add(Projections.Property("t.Name"), "Name")
                .Add(Projections.Property("t.Identifier"), "IdentifierString")
                .Add(Projections.Property("t.Filename"), "Filename")
                .Add(Projections.Property("t.AlphaFilename"), "AlphaFilename")
                .Add(Projections.Property("t.TextureType"), "TextureType"));
            // The second query is limited to the shader stats that the first query returned.
            criteria.Add(Restrictions.In("ShaderStat.Id", shaderStats.Select(item => item.Id).ToList()));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(TextureStatDto)));
            IList<TextureStatDto> textureStats =
                locator.FindAll<TextureStat, TextureStatDto>(criteria);

            foreach (TextureStatDto textureStat in textureStats)
            {
                // Each texture row is added to the TextureStats list of the shader stat it
                // references.
                idLookup[textureStat.ShaderStatId].TextureStats.Add(textureStat);
            }
        }

        /// <summary>
        /// Loads whole TxdExportSizeStat entities for the rooms and keeps only the txd name and
        /// size of each.
        /// </summary>
        private void ProcessRoomTxdExportSizeStats(
            IRepositoryLocator locator, IDictionary<long, RoomStatDto> dtoLookup)
        {
            foreach (RoomStatDto item in dtoLookup.Values)
            {
                item.TxdExportSizes = new List<TxdExportStatDto>();
            }

            // No projection is set here, so full entities come back and ReferencedStat is read
            // from each one.
            DetachedCriteria criteria = DetachedCriteria.For<TxdExportSizeStat<RoomStat>>();
            criteria.Add(Restrictions.In("ReferencedStat.Id", dtoLookup.Keys.ToList()));
            IList<TxdExportSizeStat<RoomStat>> txdExportStats = locator.FindAll<TxdExportSizeStat<RoomStat>>(criteria);

            foreach (TxdExportSizeStat<RoomStat> txdExportStat in txdExportStats)
            {
                if (dtoLookup.ContainsKey(txdExportStat.ReferencedStat.Id))
                {
                    RoomStatDto room = dtoLookup[txdExportStat.ReferencedStat.Id];
                    room.TxdExportSizes.Add(new TxdExportStatDto(txdExportStat.TxdName, txdExportStat.Size));
                }
            }
        }

        /// <summary>
        /// Builds each room's collision polygon breakdown, with one entry per CollisionPolyStat row
        /// holding its collision flags and polygon count.
        /// </summary>
        private void ProcessRoomCollisionPolyCountStats(
            IRepositoryLocator locator, IDictionary<long, RoomStatDto> dtoLookup)
        {
            foreach (RoomStatDto item in dtoLookup.Values)
            {
                item.CollisionPolygonCountBreakdown = new List<CollisionPolyStatDto>();
            }

            DetachedCriteria criteria = DetachedCriteria.For<CollisionPolyStat<RoomStat>>();
            criteria.Add(Restrictions.In("ReferencedStat.Id", dtoLookup.Keys.ToList()));
            IList<CollisionPolyStat<RoomStat>> collisionPolygonStats = 
                locator.FindAll<CollisionPolyStat<RoomStat>>(criteria);

            foreach (CollisionPolyStat<RoomStat> collisionPolygonStat in collisionPolygonStats)
            {
                if (dtoLookup.ContainsKey(collisionPolygonStat.ReferencedStat.Id))
                {
                    RoomStatDto room = dtoLookup[collisionPolygonStat.ReferencedStat.Id];
                    CollisionPolyStatDto breakdown = new CollisionPolyStatDto(
                        collisionPolygonStat.CollisionFlags,
                        collisionPolygonStat.PolygonCount);
                    // A null primitive type stays null on the DTO; otherwise the stored value is
                    // copied across.
                    breakdown.PrimitiveType = collisionPolygonStat.PrimitiveType == null
                        ? (CollisionPrimitiveType?)null
                        : collisionPolygonStat.PrimitiveType.Value;
                    room.CollisionPolygonCountBreakdown.Add(breakdown);
                }
            }
        }

        /// <summary>
        /// Same shape as the interior entity query, but the entity stats are grouped by RoomStat.Id
        /// instead of by InteriorStat.Id.
        /// </summary>
        private void ProcessRoomEntityStats(IRepositoryLocator locator, IDictionary<long, RoomStatDto> dtoLookup)
        {
            foreach (RoomStatDto item in dtoLookup.Values)
            {
                item.Entities = new List<BasicEntityStatDto>();
            }

            DetachedCriteria criteria = DetachedCriteria.For<EntityStat>();
            criteria.CreateAlias("Entity", "ent");
            criteria.CreateAlias("ArchetypeStat", "archs");
            criteria.CreateAlias("archs.Archetype", "arch");
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("ent.Name"), "Name")
                .Add(Projections.Property("arch.Name"), "ArchetypeName")
                .Add(Projections.Property("RoomStat.Id"), "ReferencedStatId"));
            criteria.Add(Restrictions.In("RoomStat.Id", dtoLookup.Keys.ToList()));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(EntityView)));
            IList<EntityView> entities = locator.FindAll<EntityStat, EntityView>(criteria);

            foreach (EntityView entity in entities)
            {
                if (dtoLookup.ContainsKey(entity.ReferencedStatId))
                {
                    RoomStatDto room = dtoLookup[entity.ReferencedStatId];
                    room.Entities.Add(new BasicEntityStatDto(entity.Name, entity.ArchetypeName));
                }
            }
        }
        #endregion //Private Methods

        #region Operation Contracts
        /// <summary>
        /// Returns one mapped VehicleDto for each VehicleStat recorded against the build. An
        /// unknown build identifier makes the lookup throw, and a build with no vehicle stats gives
        /// an empty list.
        /// </summary>
        private VehicleDtos GetVehiclesForBuildCommand(IRepositoryLocator locator, string buildIdentifier)
        {
            #region Get Asset From Database

            Build buildDatabase = 
                this.GetAssetByIdentifier<Build>(locator, buildIdentifier, throwIfNotExist: true);

            #endregion // Get Asset From Database

            DetachedCriteria criteria = DetachedCriteria.For<VehicleStat>();
            // The restriction compares against the loaded Build entity, so the build must be
            // resolved before the query is run.
            criteria.Add(Restrictions.Eq("Build", buildDatabase));

            VehicleDtos vehicleDtos = new VehicleDtos();
            foreach (VehicleStat stat in locator.FindAll<VehicleStat>(criteria))
            {
                // The vehicle linked to the stat is mapped, not the stat itself.
                vehicleDtos.Items.Add(Mapper.Map<Vehicle, VehicleDto>(stat.Vehicle));
            }

            return vehicleDtos;
        }

        /// <summary>
        /// Returns the vehicle only when the build holds a stat for it; a missing build or vehicle
        /// identifier throws inside the lookups.
        /// </summary>
        private VehicleDto GetVehicleForBuildCommand(IRepositoryLocator locator, string buildIdentifier, string vehicleHash)
        {
            #region Get Asset From Database

            Build buildDatabase =
                this.GetAssetByIdentifier<Build>(locator, buildIdentifier, throwIfNotExist: true);

            Vehicle vehicleDatabase =
                this.GetAssetByIdentifier<Vehicle>(locator, vehicleHash, throwIfNotExist: true);

            #endregion // Get Asset From Database

            DetachedCriteria criteria = DetachedCriteria.For<VehicleStat>()
                .Add(Restrictions.Eq("Build", buildDatabase)).Add(Restrictions.Eq("Vehicle", vehicleDatabase));
            // Only whether a stat exists matters; its values are not used in the result.
            VehicleStat vehicleStat = locator.FindFirst<VehicleStat>(criteria);
            if (vehicleStat == null)
            {
                // A vehicle that exists but has no stat in this build is reported to the caller as
                // a 400 Bad Request.
                throw new WebFaultException<string>(
                    "Vehicle doesn't have a stat in build.",
                    HttpStatusCode.BadRequest);
            }

            // The result is built from the vehicle entity, so it matches what
            // GetVehiclesForBuildCommand returns for the same vehicle.
            return Mapper.Map<Vehicle, VehicleDto>(vehicleDatabase);
        }
        #endregion // Operation Contracts
    } // BuildService
} // LORVIVIO.Statistics.Server.Services
