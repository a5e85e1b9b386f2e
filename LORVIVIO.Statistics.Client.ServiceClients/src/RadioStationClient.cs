/*
 * Client for the radio station asset service, with the same five operations as the other asset
 * clients. Each captures its arguments in a lambda making one Channel call, runs it through
 * ExecuteCommand, and returns the result where the contract has one.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    
    public class RadioStationClient : ClientBaseEx<IRadioStationService>, IRadioStationService
    {
        #region Constructor(s)
        public RadioStationClient()
            : base()
        {
        }

        public RadioStationClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IGameAssetServiceBase<RadioStationDto, RadioStationDtos> Implementation
        public RadioStationDtos GetAll()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetAll();
            });
        }

        public RadioStationDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetByIdentifier(identifier);
            });
        }

        /// <summary>
        /// PutAsset comes before PutAssets here; member order does not matter because each method
        /// implements its own contract member by name.
        /// </summary>
        public RadioStationDto PutAsset(String identifier, RadioStationDto dto)
        {
            return ExecuteCommand(() =>
            {
                return Channel.PutAsset(identifier, dto);
            });
        }

        public void PutAssets(RadioStationDtos dtos)
        {
            ExecuteCommand(() =>
            {
                Channel.PutAssets(dtos);
            });
        }

        /// <summary>
        /// Only the identifier is sent, and no result comes back to confirm that a station was
        /// removed.
        /// </summary>
        public void DeleteAsset(String identifier)
        {
            ExecuteCommand(() =>
            {
                Channel.DeleteAsset(identifier);
            });
        }
        #endregion // IGameAssetServiceBase<RadioStationDto, RadioStationDtos> Implementation
    } // RadioStationClient
}
