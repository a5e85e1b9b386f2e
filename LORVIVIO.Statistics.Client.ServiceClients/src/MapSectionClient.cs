/*
 * Client for the map section asset service, with the five asset operations: get all, get by
 * identifier, put one, put many and delete. Each builds a lambda around one Channel call and runs
 * it through ExecuteCommand, returning that result where the contract has one. Constructors cover
 * the default, a message-box flag, an IServer and an explicit Binding with EndpointAddress, all
 * forwarded to the base class.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    public class MapSectionClient : ClientBaseEx<IMapSectionService>, IMapSectionService
    {
        #region Constructor(s)
        public MapSectionClient()
            : base()
        {
        }

        public MapSectionClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MapSectionClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public MapSectionClient(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Lets the caller supply the binding and remote address directly; both go to the base
        /// unchanged along with the flag.
        /// </summary>
        public MapSectionClient(Binding binding, EndpointAddress remoteAddress, Boolean displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IGameAssetServiceBase<MapSectionDto, MapSectionDtos> Implementation
        public MapSectionDtos GetAll()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetAll();
            });
        }

        public MapSectionDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetByIdentifier(identifier);
            });
        }

        /// <summary>
        /// The whole MapSectionDtos collection goes out in a single Channel call rather than one
        /// call per section, and nothing is returned.
        /// </summary>
        public void PutAssets(MapSectionDtos dtos)
        {
            ExecuteCommand(() =>
            {
                Channel.PutAssets(dtos);
            });
        }

        public MapSectionDto PutAsset(String identifier, MapSectionDto dto)
        {
            return ExecuteCommand(() =>
            {
                return Channel.PutAsset(identifier, dto);
            });
        }

        /// <summary>
        /// Only the identifier is sent; no lookup is made first to confirm that the section exists.
        /// </summary>
        public void DeleteAsset(String identifier)
        {
            ExecuteCommand(() =>
            {
                Channel.DeleteAsset(identifier);
            });
        }
        #endregion // IGameAssetServiceBase<MapSectionDto, MapSectionDtos> Implementation
    } // MapSectionClient
}
