using System;
using System.ServiceModel;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;

namespace LORVIVIO.Rag.Clients
{
    /// <summary>
    /// A client which allows executing console commands on the remote console.
    /// </summary>
    public class ConsoleClient : ClientBase<IConsoleService>, IConsoleService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="ConsoleClient"/> class.
        /// </summary>
        /// <param name="binding"></param>
        /// <param name="remoteAddress"></param>
        public ConsoleClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        #endregion // Constructor(s)

        #region IConsoleService Methods

        /// <summary>
        /// Execute the specified command on the remote console.
        /// </summary>
        /// <param name="fullCommand">The command to execute.</param>
        /// <returns>The response from the remote console.</returns>
        public ConsoleCommandResponse ExecuteCommand(String fullCommand)
        {
            // The whole command line goes over as one unsplit string. The ConsoleCommandResponse
            // from the remote console is returned unchanged, with no checks made here.
            return (this.Channel.ExecuteCommand(fullCommand));
        }
        #endregion // IConsoleService Methods
    }
}
