using AutoMapper;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Domain.Entities.ExportStats;

namespace LORVIVIO.Statistics.Server.Mapping
{
    /// <summary>
    /// Maps the timed steps of a map export that the clients send to the stored steps; the export
    /// they belong to, their sections and sub task are set by the service.
    /// </summary>
    public class ExportStatProfile : Profile
    {
        public ExportStatProfile()
        {
            this.CreateMap<MapCheckStatDto, MapExportMapCheckStat>()
                .ForMember(x => x.Id, m => m.Ignore());
            this.CreateMap<SectionExportStatDto, MapExportSectionExportStat>()
                .ForMember(x => x.Id, m => m.Ignore());
            this.CreateMap<SectionExportSubStatDto, MapExportSectionExportSubStat>()
                .ForMember(x => x.Id, m => m.Ignore())
                .ForMember(x => x.ExportSubTask, m => m.Ignore());
            this.CreateMap<ImageBuildStatDto, MapExportImageBuildStat>()
                .ForMember(x => x.Id, m => m.Ignore())
                .ForMember(x => x.MapSections, m => m.Ignore());
        }
    } // ExportStatProfile
} // LORVIVIO.Statistics.Server.Mapping namespace
