using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Provides access to the entities.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class EntityService : GameAssetServiceBase<Entity, EntityDto, EntityDtos>, IEntityService
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityService"/> class.
        /// </summary>
        /// <param name="server"></param>
        public EntityService(IServer server)
            : base(server)
        {
        }
    } // EntityService
} // LORVIVIO.Statistics.Server.Services
