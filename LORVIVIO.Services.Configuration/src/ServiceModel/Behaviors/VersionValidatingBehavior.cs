using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration.ServiceModel.Contracts;

namespace LORVIVIO.Services.Configuration.ServiceModel.Behaviors
{

    /// <summary>
    /// Makes clients send the version of their contract assembly with each request, and makes
    /// services refuse requests from clients whose contract version they cannot serve: another
    /// major version, or a newer minor version than the service's. A request without the version
    /// header (a client built without this behaviour) is served.
    /// </summary>
    public class VersionValidatingBehavior : IEndpointBehavior, IContractBehavior
    {
        #region Constants
        /// <summary>
        /// Name of the message header carrying the client's contract version.
        /// </summary>
        public const String HeaderName = "ContractVersion";
        #endregion // Constants

        #region Member Data
        private readonly ILog _log;

        private readonly Contracts.Version _version;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying the log and the contract version of this side.
        /// </summary>
        public VersionValidatingBehavior(ILog log, Contracts.Version version)
        {
            this._log = log;
            this._version = version ?? throw new ArgumentNullException(nameof(version));
        }
        #endregion // Constructor(s)

        #region IEndpointBehavior Implementation
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            AddClientInspector(clientRuntime);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            AddDispatchInspector(endpointDispatcher.DispatchRuntime);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion // IEndpointBehavior Implementation

        #region IContractBehavior Implementation
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            AddClientInspector(clientRuntime);
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            AddDispatchInspector(dispatchRuntime);
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
        #endregion // IContractBehavior Implementation

        #region Private Methods
        /// <summary>
        /// The behaviour stands on both the endpoint and the contract, so each inspector is added
        /// once only.
        /// </summary>
        private void AddClientInspector(ClientRuntime clientRuntime)
        {
            if (!clientRuntime.MessageInspectors.OfType<ClientVersionInspector>().Any())
                clientRuntime.MessageInspectors.Add(new ClientVersionInspector(this._version));
        }

        private void AddDispatchInspector(DispatchRuntime dispatchRuntime)
        {
            if (!dispatchRuntime.MessageInspectors.OfType<DispatchVersionInspector>().Any())
                dispatchRuntime.MessageInspectors.Add(new DispatchVersionInspector(this._version, this._log));
        }

        /// <summary>
        /// Whether a service of version <paramref name="service"/> serves a client of version
        /// <paramref name="client"/>.
        /// </summary>
        private static bool IsCompatible(Contracts.Version service, Contracts.Version client)
        {
            return (client.Major == service.Major && client.Minor <= service.Minor);
        }
        #endregion // Private Methods

        #region Message Inspectors
        /// <summary>
        /// Adds the version header to each request.
        /// </summary>
        private sealed class ClientVersionInspector : IClientMessageInspector
        {
            private readonly Contracts.Version _version;

            public ClientVersionInspector(Contracts.Version version)
            {
                this._version = version;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                request.Headers.Add(MessageHeader.CreateHeader(HeaderName, Contracts.Version.XmlNamespace, this._version));
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }
        }

        /// <summary>
        /// Refuses requests whose version header names a version this service cannot serve.
        /// </summary>
        private sealed class DispatchVersionInspector : IDispatchMessageInspector
        {
            private readonly Contracts.Version _version;

            private readonly ILog _log;

            public DispatchVersionInspector(Contracts.Version version, ILog log)
            {
                this._version = version;
                this._log = log;
            }

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                int index = request.Headers.FindHeader(HeaderName, Contracts.Version.XmlNamespace);
                if (index < 0)
                    return null;

                Contracts.Version clientVersion = request.Headers.GetHeader<Contracts.Version>(index);
                if (!IsCompatible(this._version, clientVersion))
                {
                    String message = String.Format("Client contract version {0} is not served by service contract version {1} ({2}).",
                        clientVersion, this._version, request.Headers.Action);
                    this._log?.Warning(message);
                    throw new FaultException(message);
                }
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
            }
        }
        #endregion // Message Inspectors
    }

} // LORVIVIO.Services.Configuration.ServiceModel.Behaviors namespace
