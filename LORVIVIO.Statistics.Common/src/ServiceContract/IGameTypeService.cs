using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.Enums;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's GameType service.
    /// </summary>
    [ServiceContract]
    public interface IGameTypeService : IEnumServiceBase<GameTypeDto, GameTypeDtos>
    {
    } // IGameTypeService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
