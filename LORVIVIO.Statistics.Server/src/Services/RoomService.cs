using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Provides access to the rooms.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RoomService : GameAssetServiceBase<Room, RoomDto, RoomDtos>, IRoomService
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="RoomService"/> class.
        /// </summary>
        /// <param name="server"></param>
        public RoomService(IServer server)
            : base(server)
        {
        }
    } // RoomService
} // LORVIVIO.Statistics.Server.Services
