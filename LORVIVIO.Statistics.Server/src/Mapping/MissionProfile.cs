using AutoMapper;
using LORVIVIO.Model.Common.Mission;

namespace LORVIVIO.Statistics.Server.Mapping
{
    /// <summary>
    /// Maps the missions and checkpoints that the mission data submits onto the stored ones. The
    /// game type, category and checkpoints of a mission are set by the game asset service itself.
    /// </summary>
    public class MissionProfile : Profile
    {
        public MissionProfile()
        {
            this.CreateMap<Mission, LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>()
                .ForMember(x => x.Identifier, m => m.MapFrom(x => x.Hash.ToString()))
                .ForMember(x => x.Id, m => m.Ignore())
                .ForMember(x => x.GameType, m => m.Ignore())
                .ForMember(x => x.Category, m => m.Ignore())
                .ForMember(x => x.Checkpoints, m => m.Ignore());
            this.CreateMap<IMissionCheckpoint, LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint>()
                .ForMember(x => x.Id, m => m.Ignore())
                .ForMember(x => x.Mission, m => m.Ignore());
        }
    } // MissionProfile
} // LORVIVIO.Statistics.Server.Mapping namespace
