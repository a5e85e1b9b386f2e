/*
 * Logs traffic on a WCF endpoint, on both the client side and the service side, through message
 * inspectors. For each endpoint the behaviour adds one LoggingInspector holding the log and the
 * endpoint's address. The inspector logs each request's action at debug level and returns that
 * action as correlation state. WCF passes that state to the matching reply hook, so a fault reply
 * can be logged as a warning that names the request it answers. With no log, no inspector is
 * added.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Services.Configuration.ServiceModel.Behaviors
{

    /// <summary>
    /// Writes each request an endpoint sends or receives to a log (debug level), and each fault
    /// reply as a warning.
    /// </summary>
    public class LoggingEndpointBehavior : IEndpointBehavior
    {
        #region Member Data
        private readonly ILog _log;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying the log to write to.
        /// </summary>
        public LoggingEndpointBehavior(ILog log)
        {
            // May be null; both Apply methods then add nothing, and the behaviour has no effect.
            this._log = log;
        }
        #endregion // Constructor(s)

        #region IEndpointBehavior Implementation
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Client side: the inspector sees each outgoing request and the reply that comes back
            // for it.
            if (this._log != null)
                clientRuntime.MessageInspectors.Add(new LoggingInspector(this._log, endpoint.Address.Uri));
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Service side: the inspector sees each incoming request and the reply sent for it.
            if (this._log != null)
                endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new LoggingInspector(this._log, endpoint.Address.Uri));
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion // IEndpointBehavior Implementation

        #region Message Inspector
        /// <summary>
        /// Logs the action of each request and the faults of the replies.
        /// </summary>
        private sealed class LoggingInspector : IClientMessageInspector, IDispatchMessageInspector
        {
            private readonly ILog _log;

            private readonly Uri _uri;

            public LoggingInspector(ILog log, Uri uri)
            {
                this._log = log;
                this._uri = uri;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                this._log.Debug("Sending '{0}' to {1}.", request.Headers.Action, this._uri);
                // The action becomes the correlation state, so the reply hook can name the
                // request, for example "Sending 'X'" followed by "Fault reply to 'X'".
                return request.Headers.Action;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
                // The null check comes before IsFault, so a missing reply is skipped instead of
                // dereferenced.
                if (reply != null && reply.IsFault)
                    this._log.Warning("Fault reply to '{0}' from {1}.", correlationState, this._uri);
            }

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                this._log.Debug("Received '{0}' on {1}.", request.Headers.Action, this._uri);
                // Same correlation as on the client side, read back in BeforeSendReply.
                return request.Headers.Action;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                // For one-way operations there is no reply to send, so reply can be null here.
                if (reply != null && reply.IsFault)
                    this._log.Warning("Fault reply to '{0}' on {1}.", correlationState, this._uri);
            }
        }
        #endregion // Message Inspector
    }

} // LORVIVIO.Services.Configuration.ServiceModel.Behaviors namespace
