using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Entity service.
    /// </summary>
    [ServiceContract]
    public interface IEntityService : IGameAssetServiceBase<EntityDto, EntityDtos>
    {
    } // IEntityService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
