/*
 * Client for the level asset service, offering the same five asset operations as the other asset
 * clients. Each one wraps a single Channel call in a lambda and runs it through ExecuteCommand,
 * returning that result for the members that have one. It can be built with the default or
 * message-box constructor, from an IServer, or from an explicit WCF Binding and EndpointAddress,
 * and every variant passes its arguments straight to the base class.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    public class LevelClient : ClientBaseEx<ILevelService>, ILevelService
    {
        #region Constructor(s)
        public LevelClient()
            : base()
        {
        }

        public LevelClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LevelClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public LevelClient(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// The binding and address go to the base together with the flag, so the caller picks the
        /// endpoint in code instead of relying on the parameterless constructor.
        /// </summary>
        public LevelClient(Binding binding, EndpointAddress remoteAddress, Boolean displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IGameAssetServiceBase<LevelDto, LevelDtos> Implementation
        public LevelDtos GetAll()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetAll();
            });
        }

        public LevelDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetByIdentifier(identifier);
            });
        }

        public void PutAssets(LevelDtos dtos)
        {
            ExecuteCommand(() =>
            {
                Channel.PutAssets(dtos);
            });
        }

        /// <summary>
        /// identifier and dto travel as separate arguments, and nothing here checks that they refer
        /// to the same level.
        /// </summary>
        public LevelDto PutAsset(String identifier, LevelDto dto)
        {
            return ExecuteCommand(() =>
            {
                return Channel.PutAsset(identifier, dto);
            });
        }

        public void DeleteAsset(String identifier)
        {
            ExecuteCommand(() =>
            {
                Channel.DeleteAsset(identifier);
            });
        }
        #endregion // IGameAssetServiceBase<LevelDto, LevelDtos> Implementation
    } // LevelClient
}
