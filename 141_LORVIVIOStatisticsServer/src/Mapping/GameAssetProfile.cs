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
            this.CreateMap<Build, BuildDto>();
            this.CreateMap<Cutscene, CutsceneDto>();
        }
    } // GameAssetProfile
} // LORVIVIO.Statistics.Server.Mapping namespace
