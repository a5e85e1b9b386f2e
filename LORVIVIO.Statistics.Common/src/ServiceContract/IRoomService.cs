using System;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Room service.
    /// </summary>
    [ServiceContract]
    public interface IRoomService : IGameAssetServiceBase<RoomDto, RoomDtos>
    {
    } // IRoomService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
