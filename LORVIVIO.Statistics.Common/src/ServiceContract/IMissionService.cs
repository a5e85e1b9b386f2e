using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Mission service.
    /// </summary>
    [ServiceContract]
    public interface IMissionService : IGameAssetServiceBase<MissionDto, MissionDtos>
    {
    } // IMissionService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
