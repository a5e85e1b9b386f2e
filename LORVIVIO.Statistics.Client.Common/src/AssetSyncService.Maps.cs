/*
 * AutoMapper configuration that turns the local asset models into the stat bundle dtos that
 * AssetSyncService sends. CreateStatBundleMaps registers every map on the configuration it is
 * given, and many members go through option methods of this class. ArchetypeKind and BundleKind
 * send each archetype to the map for its concrete kind. AddShadersAndTextures runs after mapping
 * to fill the shader and texture lists that the maps ignore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// The maps from the local models to the stat bundles that the per-build syncs send, made with
    /// the member options of this class.
    /// </summary>
    public partial class AssetSyncService
    {
        #region Stat Bundle Maps
        /// <summary>
        /// Adds the stat bundle maps to the static mapper's configuration.
        /// </summary>
        internal static void CreateStatBundleMaps(IMapperConfigurationExpression cfg)
        {
            // Enum values travel as their enum dto, named after the member.
            cfg.CreateMap<LORVIVIO.Platform.Platform, PlatformDto>()
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src))
                .ForMember(dest => dest.Name, MapPlatformName);
            cfg.CreateMap<LORVIVIO.Platform.FileType, FileTypeDto>()
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src))
                .ForMember(dest => dest.Name, MapFileTypeName);
            // PrimitiveType is ignored, so it keeps the dto's default value.
            cfg.CreateMap<KeyValuePair<CollisionType, UInt32>, CollisionPolyStatDto>()
                .ForMember(dest => dest.PolygonCount, MapCollisionPolygonCount)
                .ForMember(dest => dest.CollisionFlags, MapCollisionFlags)
                .ForMember(dest => dest.PrimitiveType, opt => opt.Ignore());
            // Each dictionary entry becomes one stat, with the key as Name and the value as Size.
            cfg.CreateMap<KeyValuePair<String, UInt32>, TxdExportStatDto>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Key))
                .ForMember(dest => dest.Size, opt => opt.MapFrom(src => src.Value));
            // CollisionFlags is cast to UInt32, so the dto carries the raw flag bits.
            cfg.CreateMap<CollisionInfo, CollisionPolyStatDto>()
                .ForMember(dest => dest.CollisionFlags, opt => opt.MapFrom(src => (UInt32)src.CollisionFlags))
                .ForMember(dest => dest.PolygonCount, opt => opt.MapFrom(src => src.Count));

            // Levels.
            cfg.CreateMap<ILevel, LevelStatBundleDto>()
                .ForMember(dest => dest.LowerLeft, opt => opt.MapFrom(src => src.ImageBounds != null ? src.ImageBounds.Min : null))
                .ForMember(dest => dest.UpperRight, opt => opt.MapFrom(src => src.ImageBounds != null ? src.ImageBounds.Max : null))
                .ForMember(dest => dest.ImageBugstarId, opt => opt.Ignore())
                .ForMember(dest => dest.ImageData, opt => opt.Ignore());

            // The map hierarchy: areas hold their child nodes, which the sync adds itself.
            cfg.CreateMap<IMapNode, BasicMapNodeStatBaseDto>()
                .ForMember(dest => dest.Identifier, MapNodeHash)
                .ForMember(dest => dest.IdentifierString, opt => opt.Ignore())
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.ParentId, opt => opt.Ignore())
                .Include<IMapArea, BasicMapAreaStatDto>()
                .Include<IMapSection, BasicMapSectionStatDto>();
            // Through the Include calls above, areas and sections also get the IMapNode members
            // (Id and ParentId ignored). The Identifier set here overrides the base one.
            cfg.CreateMap<IMapArea, BasicMapAreaStatDto>()
                .ForMember(dest => dest.ChildNodes, IgnoreAreaChildNodes)
                .ForMember(dest => dest.Identifier, MapAreaHash);
            // Type is sent as the enum's name text, not its number.
            cfg.CreateMap<IMapSection, BasicMapSectionStatDto>()
                .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.Type.ToString()))
                .ForMember(dest => dest.VectorMapPoints, MapSectionVectorMapPoints)
                .ForMember(dest => dest.Identifier, MapSectionHash);

            // Map area and map section stats.
            cfg.CreateMap<IMapArea, MapAreaStatBundleDto>()
                .ForMember(dest => dest.ExportDataPath, opt => opt.Ignore())
                .ForMember(dest => dest.ProcessedDataPath, opt => opt.Ignore());
            // Each attribute entry becomes name, type and value text through option methods.
            cfg.CreateMap<KeyValuePair<String, Object>, MapSectionAttributeStatDto>()
                .ForMember(dest => dest.Value, MapAttributeValueText)
                .ForMember(dest => dest.Type, MapAttributeTypeName)
                .ForMember(dest => dest.Name, MapAttributeName);
            // Members are matched by name, with no extra setup.
            cfg.CreateMap<IMemoryStat, MemoryStatDto>();
            cfg.CreateMap<KeyValuePair<LORVIVIO.Platform.FileType, IMemoryStat>, MapSectionMemoryStatDto>()
                .ForMember(dest => dest.MemorySat, MapFileTypeMemoryStat)
                .ForMember(dest => dest.FileType, MapFileTypeKey);
            cfg.CreateMap<KeyValuePair<LORVIVIO.Platform.Platform, IMapSectionPlatformStat>, MapSectionPlatformStatDto>()
                .ForMember(dest => dest.FileTypeSizes, MapPlatformFileTypeSizes)
                .ForMember(dest => dest.Platform, MapPlatformKey);
            // The two maps onto MapSectionAggregateStatDto leave out different members. StatKey
            // skips the polygon counts, and the statistic skips group, LOD level, entity type and
            // prop-group.
            cfg.CreateMap<StatKey, MapSectionAggregateStatDto>()
                .ForMember(dest => dest.CollisionTypePolygonCounts, opt => opt.Ignore());
            cfg.CreateMap<IMapSectionStatistic, MapSectionAggregateStatDto>()
                .ForMember(dest => dest.Group, opt => opt.Ignore())
                .ForMember(dest => dest.LodLevel, opt => opt.Ignore())
                .ForMember(dest => dest.EntityType, opt => opt.Ignore())
                .ForMember(dest => dest.IncludesPropGroup, opt => opt.Ignore());
            // AggregatedStats is built by calling MapAggregateStat on each item and listing the
            // results, not through a registered collection map.
            cfg.CreateMap<IMapSection, MapSectionStatBundleDto>()
                .ForMember(dest => dest.CollisionTypePolygonCounts, opt => opt.MapFrom(src => src.CollisionPolygonCountBreakdown))
                .ForMember(dest => dest.Attributes, MapSectionContainerAttributes)
                .ForMember(dest => dest.AggregatedStats, opt => opt.MapFrom(src => src.AggregatedStats.Select(item => MapAggregateStat(item)).ToList()));

            // Archetypes, each as the bundle of its kind.
            cfg.CreateMap<IMapArchetype, ArchetypeStatBundle>()
                .ConvertUsing((src, dest, context) => (ArchetypeStatBundle)context.Mapper.Map(src, ArchetypeKind(src), BundleKind(src)));
            // The base archetype map above maps again through context.Mapper with the runtime
            // kind. For example, an IFragmentArchetype source goes to FragmentArchetypeStatBundle
            // through the map registered here.
            CreateArchetypeStatMap<IDrawableArchetype, DrawableArchetypeStatBundle>(cfg)
                .ForMember(dest => dest.DrawableLods, opt => opt.MapFrom(src => src.DrawableLODs));
            CreateArchetypeStatMap<IFragmentArchetype, FragmentArchetypeStatBundle>(cfg)
                .ForMember(dest => dest.DrawableLods, opt => opt.MapFrom(src => src.DrawableLODs));
            // Rooms and portals are ignored, so interior bundles keep their default values.
            CreateArchetypeStatMap<IInteriorArchetype, InteriorArchetypeStatBundle>(cfg)
                .ForMember(dest => dest.Rooms, opt => opt.Ignore())
                .ForMember(dest => dest.Portals, opt => opt.Ignore());
            // Components are sent as their hash text, in the same form as ArchetypeIdentifier.
            CreateArchetypeStatMap<IStatedAnimArchetype, StatedAnimArchetypeStatBundle>(cfg)
                .ForMember(dest => dest.ComponentArchetypeIdentifiers, opt => opt.MapFrom(src => src.ComponentArchetypes.Select(item => item.Hash.ToString()).ToList()));
            // LodLevel takes the dictionary key; distance and polygon count are ignored.
            cfg.CreateMap<KeyValuePair<MapDrawableLODLevel, IMapDrawableLOD>, DrawableLodStatDto>()
                .ForMember(dest => dest.LodLevel, opt => opt.MapFrom(src => src.Key))
                .ForMember(dest => dest.LodDistance, opt => opt.Ignore())
                .ForMember(dest => dest.PolygonCount, opt => opt.Ignore());

            // Entities.
            cfg.CreateMap<IEntity, EntityStatBundle>()
                .ForMember(dest => dest.ParentType, MapParentTypeName)
                .ForMember(dest => dest.ParentIdentifier, MapParentHash)
                .ForMember(dest => dest.ArchetypeType, MapArchetypeTypeName)
                .ForMember(dest => dest.ArchetypeIdentifier, MapArchetypeHash)
                .ForMember(dest => dest.EntityIdentifier, MapEntityHash)
                .ForMember(dest => dest.LodParentEntityIdentifier, opt => opt.MapFrom(src => src.LodParent != null ? src.LodParent.Hash.ToString() : null));

            // Characters, vehicles and weapons, with a stat per platform.
            cfg.CreateMap<ICharacterPlatformStat, CharacterPlatformStatBundleDto>();
            // Only the values of PlatformStats are mapped, so the platform keys are dropped.
            // Shaders, textures and shader stats are ignored here and filled by AfterMap.
            cfg.CreateMap<ICharacter, CharacterStatBundleDto>()
                .ForMember(dest => dest.CharacterPlatformStats, opt => opt.MapFrom(src => src.PlatformStats.Values))
                .ForMember(dest => dest.Shaders, opt => opt.Ignore())
                .ForMember(dest => dest.Textures, opt => opt.Ignore())
                .ForMember(dest => dest.ShaderStats, opt => opt.Ignore())
                .AfterMap((src, dest) => AddShadersAndTextures(src.Shaders, src.Textures, dest));
            cfg.CreateMap<IVehiclePlatformStat, VehiclePlatformStatBundleDto>();
            // Same pattern as characters, except that option methods ignore shaders and textures.
            cfg.CreateMap<IVehicle, VehicleStatBundleDto>()
                .ForMember(dest => dest.VehiclePlatformStats, opt => opt.MapFrom(src => src.PlatformStats.Values))
                .ForMember(dest => dest.Shaders, IgnoreVehicleShaders)
                .ForMember(dest => dest.Textures, IgnoreVehicleTextures)
                .ForMember(dest => dest.ShaderStats, opt => opt.Ignore())
                .AfterMap((src, dest) => AddShadersAndTextures(src.Shaders, src.Textures, dest));
            cfg.CreateMap<IWeaponPlatformStat, WeaponPlatformStatBundleDto>();
            // Same pattern as vehicles, for weapons.
            cfg.CreateMap<IWeapon, WeaponStatBundleDto>()
                .ForMember(dest => dest.WeaponPlatformStats, opt => opt.MapFrom(src => src.PlatformStats.Values))
                .ForMember(dest => dest.Shaders, IgnoreWeaponShaders)
                .ForMember(dest => dest.Textures, IgnoreWeaponTextures)
                .ForMember(dest => dest.ShaderStats, opt => opt.Ignore())
                .AfterMap((src, dest) => AddShadersAndTextures(src.Shaders, src.Textures, dest));
        }

        /// <summary>
        /// An archetype's stats, identified by the hash of its name.
        /// </summary>
        private static IMappingExpression<TArchetype, TBundle> CreateArchetypeStatMap<TArchetype, TBundle>(IMapperConfigurationExpression cfg)
            where TArchetype : IMapArchetype
            where TBundle : ArchetypeStatBundle
        {
            // Shaders, textures and shader stats are ignored, so AfterMap alone fills them. The
            // caller adds each kind's own members to the returned expression.
            return cfg.CreateMap<TArchetype, TBundle>()
                .ForMember(dest => dest.ArchetypeIdentifier, opt => opt.MapFrom(src => src.Hash.ToString()))
                .ForMember(dest => dest.Shaders, opt => opt.Ignore())
                .ForMember(dest => dest.Textures, opt => opt.Ignore())
                .ForMember(dest => dest.ShaderStats, opt => opt.Ignore())
                .AfterMap((src, dest) => AddShadersAndTextures(src.Shaders, src.Textures, dest));
        }

        /// <summary>
        /// The model interface of an archetype's kind.
        /// </summary>
        private static Type ArchetypeKind(IMapArchetype archetype)
        {
            // Checked in this order, so an object with more than one kind interface takes the
            // first match; one that is both drawable and fragment counts as drawable.
            if (archetype is IDrawableArchetype)
                return typeof(IDrawableArchetype);
            if (archetype is IFragmentArchetype)
                return typeof(IFragmentArchetype);
            if (archetype is IInteriorArchetype)
                return typeof(IInteriorArchetype);
            if (archetype is IStatedAnimArchetype)
                return typeof(IStatedAnimArchetype);
            // Any other kind throws, and the mapping of that archetype fails with it.
            throw new NotSupportedException(String.Format("Archetype '{0}' is of no known kind ({1}).", archetype.Name, archetype.GetType().Name));
        }

        /// <summary>
        /// The stat bundle of an archetype's kind.
        /// </summary>
        private static Type BundleKind(IMapArchetype archetype)
        {
            // Goes through ArchetypeKind, so both methods agree and an unknown kind has already
            // thrown; the fourth kind falls through to StatedAnimArchetypeStatBundle.
            Type kind = ArchetypeKind(archetype);
            if (kind == typeof(IDrawableArchetype))
                return typeof(DrawableArchetypeStatBundle);
            if (kind == typeof(IFragmentArchetype))
                return typeof(FragmentArchetypeStatBundle);
            if (kind == typeof(IInteriorArchetype))
                return typeof(InteriorArchetypeStatBundle);
            return typeof(StatedAnimArchetypeStatBundle);
        }

        /// <summary>
        /// Fills a bundle's shaders, textures and shader stats: each shader with the hashes of its
        /// textures; the textures are those of the asset and of its shaders, once each.
        /// </summary>
        private static void AddShadersAndTextures(IShader[] shaders, ITexture[] textures, GameAssetStatBundleDtoBase bundle)
        {
            // Null arrays count as empty. The asset's own textures come before its shaders'
            // textures, so for a repeated hash the first one seen supplies name, filenames and
            // type.
            IEnumerable<ITexture> allTextures = (textures ?? new ITexture[0])
                .Concat((shaders ?? new IShader[0]).SelectMany(shader => shader.Textures));
            foreach (ITexture texture in allTextures)
            {
                // Duplicates are found by hash against everything the bundle already holds.
                // bundle.Textures must already exist, and each Any scan is linear, so n textures
                // cost about n² comparisons.
                if (!bundle.Textures.Any(item => item.Hash == texture.Hash))
                {
                    // TextureType is the texture's own type when it is a
                    // LORVIVIO.Model.Asset.Texture, otherwise TextureTypes.None, and it is sent as
                    // the name text.
                    bundle.Textures.Add(new TextureBundleDto()
                    {
                        Name = texture.Name,
                        Hash = texture.Hash,
                        Filename = texture.Filename,
                        AlphaFilename = texture.AlphaFilename,
                        TextureType = (texture is LORVIVIO.Model.Asset.Texture ? (texture as LORVIVIO.Model.Asset.Texture).TextureType : LORVIVIO.SceneXml.Material.TextureTypes.None).ToString()
                    });
                }
            }

            // Each shader gets one Shaders entry per hash but a ShaderStats entry every time it
            // occurs, so a shader listed twice gives two stat entries.
            foreach (IShader shader in shaders ?? new IShader[0])
            {
                if (!bundle.Shaders.Any(item => item.Hash == shader.Hash))
                {
                    bundle.Shaders.Add(new ShaderBundleDto() { Name = shader.Name, Hash = shader.Hash });
                }
                // Each stat lists its shader's texture hashes cast to Int64, in shader order with
                // duplicates kept.
                bundle.ShaderStats.Add(new ShaderStatBundleDto()
                {
                    ShaderHash = shader.Hash,
                    Textures = shader.Textures.Select(texture => (Int64)texture.Hash).ToList()
                });
            }
        }
        #endregion // Stat Bundle Maps
    } // AssetSyncService
} // LORVIVIO.Statistics.Client.Common namespace
