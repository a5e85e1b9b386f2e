/*
 * Declares AutoMapper maps from the stored game asset entities to their dtos, copying members
 * whose names match.
 */
using AutoMapper;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Server.Mapping
{
    /// <summary>
    /// Maps the stored game assets to the dtos that the services hand out.
    /// </summary>
    public class GameAssetProfile : Profile
    {
        public GameAssetProfile()
        {
            this.CreateMap<Level, LevelDto>();
            this.CreateMap<MapSection, MapSectionDto>();
            this.CreateMap<Room, RoomDto>();
            this.CreateMap<MapArea, MapAreaDto>();
            this.CreateMap<Entity, EntityDto>();
            this.CreateMap<Build, BuildDto>();
            this.CreateMap<Cutscene, CutsceneDto>();
            // Include makes the Archetype map dispatch on the runtime type, so a DrawableArchetype
            // held as an Archetype comes out as a DrawableArchetypeDto. Each included pair also
            // needs its own map, declared just below.
            this.CreateMap<Archetype, ArchetypeDto>()
                .Include<DrawableArchetype, DrawableArchetypeDto>()
                .Include<FragmentArchetype, FragmentArchetypeDto>()
                .Include<InteriorArchetype, InteriorArchetypeDto>()
                .Include<StatedAnimArchetype, StatedAnimArchetypeDto>();
            this.CreateMap<DrawableArchetype, DrawableArchetypeDto>();
            this.CreateMap<FragmentArchetype, FragmentArchetypeDto>();
            this.CreateMap<InteriorArchetype, InteriorArchetypeDto>();
            this.CreateMap<StatedAnimArchetype, StatedAnimArchetypeDto>();
        }
    } // GameAssetProfile
} // LORVIVIO.Statistics.Server.Mapping namespace
