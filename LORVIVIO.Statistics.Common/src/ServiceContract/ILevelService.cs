using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Level service.
    /// </summary>
    [ServiceContract]
    public interface ILevelService : IGameAssetServiceBase<LevelDto, LevelDtos>
    {
    } // ILevelService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
