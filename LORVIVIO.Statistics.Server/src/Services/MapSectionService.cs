using System;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using MSS = LORVIVIO.Statistics.Common.ServiceContract.IMapSectionService;


namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Service contract used to retrieve information about the map sections used
    /// within the games levels.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MapSectionService : 
        GameAssetServiceBase<MapSection, MapSectionDto, MapSectionDtos>,
        MSS
    {
        /// <summary>
        /// A single instance serves all calls concurrently, so any state kept here or in the base
        /// is shared across requests and must tolerate parallel access. The server passed in is
        /// handed to the base lookup class unchanged.
        /// </summary>
        public MapSectionService(IServer server)
            : base(server)
        {
        }
    }

} // LORVIVIO.Statistics.Server.Services namespace
