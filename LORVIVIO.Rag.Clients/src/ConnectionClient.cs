/*
 * Wraps the remote connection service as a WCF client: the constructor hands the binding and
 * endpoint address to ClientBase, and GetGameConnections forwards over the resulting channel and
 * returns the remote reply unchanged.
 */
using System.ServiceModel;

using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;

namespace LORVIVIO.Rag.Clients
{
    public class ConnectionClient : ClientBase<IConnectionService>, IConnectionService
    {

        #region Constructor(s)

        public ConnectionClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        #endregion // Constructor(s)

        #region IConnectionService Interface Methods

        /// <summary>
        /// Gets all the available game connections.
        /// </summary>
        /// <returns>All available game connections.</returns>
        public System.Collections.Generic.IEnumerable<GameConnection> GetGameConnections()
        {
            // This call waits for the service's reply; a failed call throws here, and a faulted
            // client then has to be aborted rather than closed.
            return (this.Channel.GetGameConnections());
        }

        #endregion // IConnectionService Interface Methods

    } // ConnectionClient

} // LORVIVIO.Rag.Clients namespace
