using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's MapSection service.
    /// </summary>
    [ServiceContract]
    public interface IMapSectionService : IGameAssetServiceBase<MapSectionDto, MapSectionDtos>
    {
    } // IMapSectionService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
