/*
 * Client for the game type service, whose only operation is GetAll. The call is wrapped in a
 * lambda, run through ExecuteCommand, and the GameTypeDtos it yields go back to the caller.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    public class GameTypeClient : ClientBaseEx<IGameTypeService>, IGameTypeService
    {
        #region Constructor(s)
        public GameTypeClient()
            : base()
        {
        }

        /// <summary>
        /// The flag goes straight to the base constructor and is not read here.
        /// </summary>
        public GameTypeClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IEnumServiceBase<GameTypeDto, GameTypeDtos> Implementation
        public GameTypeDtos GetAll()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetAll();
            });
        }
        #endregion // IEnumServiceBase<GameTypeDto, GameTypeDtos> Implementation
    } // GameTypeClient
}
