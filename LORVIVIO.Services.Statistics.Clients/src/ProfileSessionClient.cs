using System;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;
using LORVIVIO.Services.Statistics.Contracts.ServiceContracts;
using ServerContracts = LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server;

namespace LORVIVIO.Services.Statistics.Clients
{

    /// <summary>
    /// Communication client for the Statistics service.
    /// </summary>
    public class ProfileSessionClient : ConfigClientBase<IProfileSessionService>, IProfileSessionService, ServerContracts.IProfileSessionService
    {
        #region Constructor(s)
        
        /// <summary>
        /// Default constructor. Retrieves the default url from configuration
        /// system.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="uriScheme"></param>
        /// <param name="log"></param>
        public ProfileSessionClient(IServer server, String uriScheme, ILog log)
            : base(server, uriScheme, log)
        {
        }

        #endregion // Constructor(s)

        #region Implemented Methods

        /// <summary>
        /// Add a profile session to the database.
        /// </summary>
        /// <param name="profileSessionDto"></param>
        public void AddSession(ProfileSession profileSessionDto)
        {
            // The blocking call is made through the server contract, so the channel is cast to it.
            base.ExecuteClientAction(
                channel => ((ServerContracts.IProfileSessionService)channel).AddSession(profileSessionDto));
        }

        /// <summary>
        /// Add a profile session to the database async.
        /// </summary>
        /// <param name="profileSessionDto"></param>
        async public Task AddSessionAsync(ProfileSession profileSessionDto)
        {
            // The async path calls the channel's async operation directly, without the cast the
            // blocking call needs.
            await base.ExecuteAsyncClientAction(channel => channel.AddSessionAsync(profileSessionDto));
        }

        #endregion // Implemented Methods
    } // ProfileSessionClient
}
