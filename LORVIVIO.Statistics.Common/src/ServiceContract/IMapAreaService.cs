using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's MapArea service.
    /// </summary>
    [ServiceContract]
    public interface IMapAreaService : IGameAssetServiceBase<MapAreaDto, MapAreaDtos>
    {
    } // IMapAreaService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
