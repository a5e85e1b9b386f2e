/*
 * Client for the platform service, whose only operation is GetAll. The call is wrapped in a
 * lambda, run through ExecuteCommand, and the PlatformDtos it yields go back to the caller.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    public class PlatformClient : ClientBaseEx<IPlatformService>, IPlatformService
    {
        #region Constructor(s)
        public PlatformClient()
            : base()
        {
        }

        /// <summary>
        /// The flag goes straight to the base constructor and is not read here.
        /// </summary>
        public PlatformClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IEnumServiceBase<PlatformDto, PlatformDtos> Implementation
        public PlatformDtos GetAll()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetAll();
            });
        }
        #endregion // IEnumServiceBase<PlatformDto, PlatformDtos> Implementation
    } // PlatformClient
}
