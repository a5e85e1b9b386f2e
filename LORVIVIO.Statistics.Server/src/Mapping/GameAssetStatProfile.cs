/*
 * Declares the AutoMapper maps between the stat bundle dtos and the stored stat entities, in both
 * directions where stats are read back. Members that hold other entities, positions, bounding
 * boxes or child collections are ignored. Mapping a bundle onto an existing entity therefore
 * leaves those members as they were, and the calling service must fill them. The map node and
 * archetype maps ignore every member and only pick which entity subclass to create.
 */
using AutoMapper;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;

namespace LORVIVIO.Statistics.Server.Mapping
{
    /// <summary>
    /// Maps the stat bundles the clients send to the stored stats and back. References to other
    /// stored entities (build, asset, platform, shader stats) are set by the services themselves.
    /// </summary>
    public class GameAssetStatProfile : Profile
    {
        public GameAssetStatProfile()
        {
            this.CreateMap<Vehicle, VehicleDto>();
            this.CreateMap<Weapon, WeaponDto>();
            this.CreateMap<Character, CharacterDto>();
            // A missing game type maps to null; otherwise a new GameTypeDto carries over only its
            // Value.
            this.CreateMap<Mission, MissionDto>()
                .ForMember(x => x.GameType, m => m.MapFrom(x => x.GameType == null ? null : new LORVIVIO.Statistics.Common.Dto.Enums.GameTypeDto { Value = x.GameType.Value }));

            // The identifier is the bundle's hash as text, and ModifiedOn is stamped with the UTC
            // time of each mapping rather than taken from the bundle; textures below do the same.
            this.CreateMap<ShaderBundleDto, Shader>()
                .ForMember(x => x.Identifier, m => m.MapFrom(x => x.Hash.ToString()))
                .ForMember(x => x.ModifiedOn, m => m.MapFrom(x => System.DateTime.UtcNow));
            this.CreateMap<TextureBundleDto, Texture>()
                .ForMember(x => x.Identifier, m => m.MapFrom(x => x.Hash.ToString()))
                .ForMember(x => x.ModifiedOn, m => m.MapFrom(x => System.DateTime.UtcNow));

            // Shader stats and per-platform rows are left out here and filled separately. The
            // reverse map likewise leaves out the shader, texture and shader stat lists.
            this.CreateMap<VehicleStatBundleDto, VehicleStat>()
                .ForMember(x => x.ShaderStats, m => m.Ignore())
                .ForMember(x => x.VehiclePlatformStats, m => m.Ignore());
            this.CreateMap<VehicleStat, VehicleStatBundleDto>()
                .ForMember(x => x.Shaders, m => m.Ignore())
                .ForMember(x => x.Textures, m => m.Ignore())
                .ForMember(x => x.ShaderStats, m => m.Ignore());
            // Platform is ignored on the way in; on the way out it becomes a new PlatformDto
            // holding just its Value. The weapon and character pairs below follow the same
            // pattern.
            this.CreateMap<VehiclePlatformStatBundleDto, VehiclePlatformStat>()
                .ForMember(x => x.Platform, m => m.Ignore());
            this.CreateMap<VehiclePlatformStat, VehiclePlatformStatBundleDto>()
                .ForMember(x => x.Platform, m => m.MapFrom(x => new LORVIVIO.Statistics.Common.Dto.Enums.PlatformDto { Value = x.Platform.Value }));

            this.CreateMap<WeaponStatBundleDto, WeaponStat>()
                .ForMember(x => x.ShaderStats, m => m.Ignore())
                .ForMember(x => x.WeaponPlatformStats, m => m.Ignore());
            this.CreateMap<WeaponStat, WeaponStatBundleDto>()
                .ForMember(x => x.Shaders, m => m.Ignore())
                .ForMember(x => x.Textures, m => m.Ignore())
                .ForMember(x => x.ShaderStats, m => m.Ignore());
            this.CreateMap<WeaponPlatformStatBundleDto, WeaponPlatformStat>()
                .ForMember(x => x.Platform, m => m.Ignore());
            this.CreateMap<WeaponPlatformStat, WeaponPlatformStatBundleDto>()
                .ForMember(x => x.Platform, m => m.MapFrom(x => new LORVIVIO.Statistics.Common.Dto.Enums.PlatformDto { Value = x.Platform.Value }));

            this.CreateMap<CharacterStatBundleDto, CharacterStat>()
                .ForMember(x => x.ShaderStats, m => m.Ignore())
                .ForMember(x => x.CharacterPlatformStats, m => m.Ignore());
            this.CreateMap<CharacterStat, CharacterStatBundleDto>()
                .ForMember(x => x.Shaders, m => m.Ignore())
                .ForMember(x => x.Textures, m => m.Ignore())
                .ForMember(x => x.ShaderStats, m => m.Ignore());
            this.CreateMap<CharacterPlatformStatBundleDto, CharacterPlatformStat>()
                .ForMember(x => x.Platform, m => m.Ignore());
            this.CreateMap<CharacterPlatformStat, CharacterPlatformStatBundleDto>()
                .ForMember(x => x.Platform, m => m.MapFrom(x => new LORVIVIO.Statistics.Common.Dto.Enums.PlatformDto { Value = x.Platform.Value }));

            // The level's corners and spawn point stats are not copied; spawn points have their
            // own map further down.
            this.CreateMap<LevelStatBundleDto, LevelStat>()
                .ForMember(x => x.LowerLeft, m => m.Ignore())
                .ForMember(x => x.UpperRight, m => m.Ignore())
                .ForMember(x => x.SpawnPointStats, m => m.Ignore());
            // With every member ignored, these maps only decide the type. A BasicMapSectionStatDto
            // held as a BasicMapNodeStatBaseDto yields a MapSectionStat, and a BasicMapAreaStatDto
            // yields a MapAreaStat, with no member copied.
            this.CreateMap<BasicMapNodeStatBaseDto, MapNodeStatBase>()
                .Include<BasicMapSectionStatDto, MapSectionStat>()
                .Include<BasicMapAreaStatDto, MapAreaStat>()
                .ForAllMembers(m => m.Ignore());
            this.CreateMap<BasicMapSectionStatDto, MapSectionStat>()
                .ForAllMembers(m => m.Ignore());
            this.CreateMap<BasicMapAreaStatDto, MapAreaStat>()
                .ForAllMembers(m => m.Ignore());
            // On the way out the name and identifier string come from the linked MapSection, not
            // from the stat itself; Identifier, ParentId and the polygon points are not filled by
            // this map.
            this.CreateMap<MapSectionStat, BasicMapSectionStatDto>()
                .ForMember(x => x.Name, m => m.MapFrom(x => x.MapSection.Name))
                .ForMember(x => x.IdentifierString, m => m.MapFrom(x => x.MapSection.Identifier))
                .ForMember(x => x.Identifier, m => m.Ignore())
                .ForMember(x => x.ParentId, m => m.Ignore())
                .ForMember(x => x.VectorMapPoints, m => m.Ignore());

            // Same type-only pattern as the map node maps: the bundle's runtime type picks one of
            // the four archetype stat subclasses, and no member is copied.
            this.CreateMap<ArchetypeStatBundle, ArchetypeStat>()
                .Include<DrawableArchetypeStatBundle, DrawableArchetypeStat>()
                .Include<FragmentArchetypeStatBundle, FragmentArchetypeStat>()
                .Include<InteriorArchetypeStatBundle, InteriorArchetypeStat>()
                .Include<StatedAnimArchetypeStatBundle, StatedAnimArchetypeStat>()
                .ForAllMembers(m => m.Ignore());
            this.CreateMap<DrawableArchetypeStatBundle, DrawableArchetypeStat>()
                .ForAllMembers(m => m.Ignore());
            this.CreateMap<FragmentArchetypeStatBundle, FragmentArchetypeStat>()
                .ForAllMembers(m => m.Ignore());
            this.CreateMap<InteriorArchetypeStatBundle, InteriorArchetypeStat>()
                .ForAllMembers(m => m.Ignore());
            this.CreateMap<StatedAnimArchetypeStatBundle, StatedAnimArchetypeStat>()
                .ForAllMembers(m => m.Ignore());
            // Id is ignored, so mapping a bundle onto a loaded room keeps its database id.
            // Bounding boxes, TXD sizes, collision counts, shader stats and entity stats are
            // filled separately.
            this.CreateMap<RoomStatBundle, RoomStat>()
                .ForMember(x => x.Id, m => m.Ignore())
                .ForMember(x => x.BoundingBoxMin, m => m.Ignore())
                .ForMember(x => x.BoundingBoxMax, m => m.Ignore())
                .ForMember(x => x.TxdExportSizes, m => m.Ignore())
                .ForMember(x => x.CollisionTypePolygonCounts, m => m.Ignore())
                .ForMember(x => x.ShaderStats, m => m.Ignore())
                .ForMember(x => x.EntityStats, m => m.Ignore());
            // Entity stats follow the room pattern and also leave out the LOD level and the LOD
            // parent and child links, which join entities to one another.
            this.CreateMap<EntityStatBundle, EntityStat>()
                .ForMember(x => x.Id, m => m.Ignore())
                .ForMember(x => x.LodLevel, m => m.Ignore())
                .ForMember(x => x.BoundingBoxMin, m => m.Ignore())
                .ForMember(x => x.BoundingBoxMax, m => m.Ignore())
                .ForMember(x => x.LodParent, m => m.Ignore())
                .ForMember(x => x.LodChildren, m => m.Ignore());
            this.CreateMap<DrawableLodStatDto, DrawableLodStat>()
                .ForMember(x => x.LodLevel, m => m.Ignore());
            // Positions of car generators, and of spawn points below, are not copied by name and
            // must be set by the caller.
            this.CreateMap<CarGenStatDto, CarGenStat>()
                .ForMember(x => x.Id, m => m.Ignore())
                .ForMember(x => x.Position, m => m.Ignore());
            this.CreateMap<SpawnPointStatDto, SpawnPointStat>()
                .ForMember(x => x.Position, m => m.Ignore())
                .ForMember(x => x.AvailabilityMode, m => m.Ignore());
            // Group, LOD level, entity type and the collision counts are left for the service to
            // set.
            this.CreateMap<MapSectionAggregateStatDto, MapSectionAggregateStat>()
                .ForMember(x => x.Group, m => m.Ignore())
                .ForMember(x => x.LodLevel, m => m.Ignore())
                .ForMember(x => x.EntityType, m => m.Ignore())
                .ForMember(x => x.CollisionTypePolygonCounts, m => m.Ignore());

            // Reading spawn points back also skips position and availability mode, so the dto
            // keeps its default values for both unless they are set elsewhere.
            this.CreateMap<SpawnPointStat, SpawnPointStatDto>()
                .ForMember(x => x.Position, m => m.Ignore())
                .ForMember(x => x.AvailabilityMode, m => m.Ignore());
        }
    } // GameAssetStatProfile
} // LORVIVIO.Statistics.Server.Mapping namespace
