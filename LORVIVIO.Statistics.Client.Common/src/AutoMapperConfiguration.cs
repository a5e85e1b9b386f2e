/*
 * Builds the process-wide AutoMapper configuration that turns local game asset models into the
 * DTOs the statistics client sends. Initialise runs once behind a lock. The asset maps give each
 * DTO the asset's name and an Identifier string, and they leave Id and ModifiedOn unset. Archetype
 * maps share one generic helper, and the stat bundle maps used by AssetSyncService are added
 * within the same configuration call.
 */
using System;
using AutoMapper;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// The maps from the local game asset model to the statistics DTOs that the sync services
    /// send; a game asset is identified on the server by the hash of its name.
    /// </summary>
    internal static class AutoMapperConfiguration
    {
        #region Fields
        /// <summary>
        /// Guards Initialise so two threads cannot both configure the static mapper.
        /// </summary>
        private static readonly object s_lock = new object();
        /// <summary>
        /// Set only after Mapper.Initialize returns; if that call throws, the flag stays false and
        /// the next call tries again.
        /// </summary>
        private static bool s_initialised;
        #endregion // Fields

        #region Public Methods
        /// <summary>
        /// Sets up the static mapper once per process.
        /// </summary>
        public static void Initialise()
        {
            // The check and the setting of s_initialised happen under the same lock, so a second
            // caller waits and then returns early.
            lock (s_lock)
            {
                if (s_initialised)
                {
                    return;
                }

                Mapper.Initialize(cfg =>
                {
                    // A level's Identifier is computed from its name with OneAtATime.ComputeHash,
                    // where the other maps read the asset's Hash; Description and LevelIdx are
                    // left unset.
                    cfg.CreateMap<ILevel, LevelDto>()
                        .ForMember(dest => dest.Id, opt => opt.Ignore())
                        .ForMember(dest => dest.ModifiedOn, opt => opt.Ignore())
                        .ForMember(dest => dest.Description, opt => opt.Ignore())
                        .ForMember(dest => dest.LevelIdx, opt => opt.Ignore())
                        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => (src as IAsset).Name))
                        .ForMember(dest => dest.Identifier, opt => opt.MapFrom(src => OneAtATime.ComputeHash((src as IAsset).Name).ToString()));
                    // The enum Type is sent as its name string.
                    cfg.CreateMap<IMapSection, MapSectionDto>()
                        .ForMember(dest => dest.Id, opt => opt.Ignore())
                        .ForMember(dest => dest.ModifiedOn, opt => opt.Ignore())
                        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => (src as IAsset).Name))
                        .ForMember(dest => dest.Identifier, opt => opt.MapFrom(src => (src as IAsset).Hash.ToString()))
                        .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.Type.ToString()));
                    cfg.CreateMap<IEntity, EntityDto>()
                        .ForMember(dest => dest.Id, opt => opt.Ignore())
                        .ForMember(dest => dest.ModifiedOn, opt => opt.Ignore())
                        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => (src as IAsset).Name))
                        .ForMember(dest => dest.Identifier, opt => opt.MapFrom(src => (src as IAsset).Hash.ToString()));
                    cfg.CreateMap<IRoom, RoomDto>()
                        .ForMember(dest => dest.Id, opt => opt.Ignore())
                        .ForMember(dest => dest.ModifiedOn, opt => opt.Ignore())
                        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => (src as IAsset).Name))
                        .ForMember(dest => dest.Identifier, opt => opt.MapFrom(src => (src as IAsset).Hash.ToString()));
                    cfg.CreateMap<IMapArea, MapAreaDto>()
                        .ForMember(dest => dest.Id, opt => opt.Ignore())
                        .ForMember(dest => dest.ModifiedOn, opt => opt.Ignore())
                        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => (src as IAsset).Name))
                        .ForMember(dest => dest.Identifier, opt => opt.MapFrom(src => (src as IAsset).Hash.ToString()));
                    // Category is sent as its enum name string.
                    cfg.CreateMap<ICharacter, CharacterDto>()
                        .ForMember(dest => dest.Id, opt => opt.Ignore())
                        .ForMember(dest => dest.ModifiedOn, opt => opt.Ignore())
                        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => (src as IAsset).Name))
                        .ForMember(dest => dest.Identifier, opt => opt.MapFrom(src => (src as IAsset).Hash.ToString()))
                        .ForMember(dest => dest.Category, opt => opt.MapFrom(src => src.Category.ToString()));
                    // Each concrete archetype kind needs its own map; the helper gives them all
                    // the same Id, ModifiedOn, Name and Identifier handling.
                    CreateArchetypeMap<IDrawableArchetype, DrawableArchetypeDto>(cfg);
                    CreateArchetypeMap<IFragmentArchetype, FragmentArchetypeDto>(cfg);
                    CreateArchetypeMap<IInteriorArchetype, InteriorArchetypeDto>(cfg);
                    CreateArchetypeMap<IStatedAnimArchetype, StatedAnimArchetypeDto>(cfg);
                    // The stat bundle maps are defined with AssetSyncService but must be
                    // registered inside this single Initialize call.
                    AssetSyncService.CreateStatBundleMaps(cfg);
                    // The sync sets a spawn point's level or archetype identifier itself.
                    cfg.CreateMap<ISpawnPoint, SpawnPointStatDto>()
                        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => (src as IAsset).Name))
                        .ForMember(dest => dest.LevelIdentifier, opt => opt.Ignore())
                        .ForMember(dest => dest.ArchetypeIdentifier, opt => opt.Ignore());
                });
                s_initialised = true;
            }
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// An archetype of a map section, identified by the hash of its name.
        /// </summary>
        private static void CreateArchetypeMap<TArchetype, TDto>(IMapperConfigurationExpression cfg)
            where TArchetype : IMapArchetype
            where TDto : ArchetypeDto
        {
            // The generic constraints let one map definition serve every archetype and DTO pair;
            // members not named here follow AutoMapper's same-name convention.
            cfg.CreateMap<TArchetype, TDto>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.ModifiedOn, opt => opt.Ignore())
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => (src as IAsset).Name))
                .ForMember(dest => dest.Identifier, opt => opt.MapFrom(src => (src as IAsset).Hash.ToString()));
        }
        #endregion // Private Methods
    } // AutoMapperConfiguration
} // LORVIVIO.Statistics.Client.Common
