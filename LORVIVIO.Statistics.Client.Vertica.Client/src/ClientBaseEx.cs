using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Client.Vertica.Client
{
    /// <summary>
    /// Base class for all service clients that allows us to handle any unhandled
    /// exceptions and log them. It also allows for our vertica services to return
    /// incredibly large objects.
    /// </summary>
    public abstract class ClientBaseEx<TChannel> : ClientBase<TChannel>
        where TChannel : class
    {
        #region Constructor

        /// <summary>
        /// Constructor for the base service client. This points the endpoint at the
        /// configured server and sets the max object graph.
        /// </summary>
        public ClientBaseEx(IVerticaServer server)
        {
            // The endpoint comes from the client's configuration, so its address is expected to
            // carry these placeholder host, port and service values; each Replace swaps every
            // match in the whole URI string, not just the matching segment.
            string address = this.Endpoint.Address.Uri.ToString();
            address = address.Replace("127.0.0.1", server.Address);
            address = address.Replace("8080", server.Port.ToString());
            address = address.Replace("VerticaService", server.Service);
            // EndpointAddress is immutable, so the rewritten URI must be assigned as a new
            // instance before the channel is first used.
            this.Endpoint.Address = new EndpointAddress(address);

            // Raising the limit on every operation's serializer lets large result graphs
            // deserialize instead of failing on the default item count.
            foreach (OperationDescription operation in this.Endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior dataContractBehavior =
                    operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                // Operations that use a different serializer carry no such behavior and are left
                // unchanged.
                if (dataContractBehavior != null)
                {
                    dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }
        }

        #endregion // Constructor

        #region Command Handlers

        /// <summary>
        /// Wraps the specified command in a method that handles service exceptions and logs them.
        /// </summary>
        /// <param name="command"></param>
        protected void ExecuteCommand(Action command)
        {
            // Exceptions are logged here and then rethrown, so callers still see every failure.
            try
            {
                command();
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Unhandled exception while communicating with the vertica services.");
                // A bare throw keeps the original stack trace of the service fault.
                throw;
            }
        }

        /// <summary>
        /// Wraps the specified command in a method that handles service exceptions and logs them.
        /// </summary>
        /// <param name="command"></param>
        protected T ExecuteCommand<T>(Func<T> command)
        {
            // Same wrapper as above but passes the service result back; nothing is returned when
            // the call throws.
            try
            {
                return command();
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Unhandled exception while communicating with the vertica services.");
                throw;
            }
        }

        #endregion // Command Handlers
    } // ClientBaseEx<TChannel>
} // LORVIVIO.Statistics.Client.Vertica.Client
