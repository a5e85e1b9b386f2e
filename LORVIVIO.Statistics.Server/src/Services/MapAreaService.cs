using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Provides access to the map areas.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MapAreaService : GameAssetServiceBase<MapArea, MapAreaDto, MapAreaDtos>, IMapAreaService
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="MapAreaService"/> class.
        /// </summary>
        /// <param name="server"></param>
        public MapAreaService(IServer server)
            : base(server)
        {
        }
    } // MapAreaService
} // LORVIVIO.Statistics.Server.Services
