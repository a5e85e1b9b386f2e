/*
 * Client for the mission asset service. Each of the five asset operations captures its arguments
 * in a lambda that makes the matching Channel call, runs it through ExecuteCommand, and returns
 * the result for the value-returning members.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    public class MissionClient : ClientBaseEx<IMissionService>, IMissionService
    {
        #region Constructor(s)
        public MissionClient()
            : base()
        {
        }

        /// <summary>
        /// The flag is forwarded to the base constructor and not read in this class.
        /// </summary>
        public MissionClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IGameAssetServiceBase<MissionDto, MissionDtos> Implementation
        public MissionDtos GetAll()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetAll();
            });
        }

        public MissionDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetByIdentifier(identifier);
            });
        }

        public void PutAssets(MissionDtos dtos)
        {
            ExecuteCommand(() =>
            {
                Channel.PutAssets(dtos);
            });
        }

        /// <summary>
        /// Returns the MissionDto that ExecuteCommand yields, which may differ from the dto passed
        /// in, so callers should use the returned object.
        /// </summary>
        public MissionDto PutAsset(String identifier, MissionDto dto)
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
        #endregion // IGameAssetServiceBase<MissionDto, MissionDtos> Implementation
    } // MissionClient
}
