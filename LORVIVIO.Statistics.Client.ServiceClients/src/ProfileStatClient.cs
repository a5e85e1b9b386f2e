using System.Collections.Generic;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Represents the client that can call methods on the
    /// Profile Stat Service remote service host.
    /// </summary>
    public class ProfileStatClient : ClientBaseEx<IProfileStatService>, IProfileStatService
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ProfileStatClient"/> 
        /// class using the specified remote service host.
        /// </summary>
        /// <param name="server">
        /// The server to use when constructing the endpoint client to make
        /// service calls.
        /// </param>
        public ProfileStatClient(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor(s)

        #region IProfileStatService Implementation
        /// <summary>
        /// Updates the master list of stat definitions.
        /// </summary>
        /// <param name="definitions"></param>
        public void UpdateDefinitions(IList<ProfileStatDefinitionDto> definitions)
        {
            // The call is passed to ExecuteCommand as a lambda rather than made on Channel
            // directly, so whatever handling ExecuteCommand applies also covers this call. The
            // list goes through unchanged: there is no null or empty check here.
            ExecuteCommand(() => Channel.UpdateDefinitions(definitions));
        }

        /// <summary>
        /// Gets the active stat definitions.
        /// </summary>
        /// <returns>A list of the active definitions.</returns>
        public IList<ProfileStatDefinitionDto> GetActiveDefinitions()
        {
            // The list is returned exactly as ExecuteCommand hands it back, with no filtering or
            // copying. Callers that need only active entries rely on the service for that.
            return ExecuteCommand(() => Channel.GetActiveDefinitions());
        }
        #endregion // IProfileStatService Implementation
    } // ProfileStatClient
} // LORVIVIO.Statistics.Client.ServiceClients
