/*
 * Hosts a WCF service, given as an instance or a type, and adjusts its endpoints as the host
 * opens. Known types are applied to every endpoint at construction and again in OnOpening. HTTP
 * and HTTPS endpoints get CorsBehavior, and endpoints that listen on the same address are made to
 * share the first one's binding object. CorsBehavior registers itself as a message inspector and
 * adds three cross-origin headers to each reply.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace LORVIVIO.Pipeline.Automation.ServerHost.WCFExtensions
{
    /// <summary>
    /// Service host of a service (instance or type) whose HTTP replies carry the cross-origin headers, so that the
    /// automation monitor's web pages (served from another port) may call it. Endpoints come from the
    /// application configuration.
    /// </summary>
    public class CorsEnabledServiceHost : ServiceHost
    {
        public CorsEnabledServiceHost(Object singletonInstance, params Uri[] baseAddresses)
            : base(singletonInstance, baseAddresses)
        {
            // Endpoints from the application configuration are already in the description once the
            // base constructor returns.
            foreach (ServiceEndpoint endpoint in this.Description.Endpoints)
                LORVIVIO.Pipeline.Automation.Common.Services.ServiceKnownTypes.Apply(endpoint);
        }

        public CorsEnabledServiceHost(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            foreach (ServiceEndpoint endpoint in this.Description.Endpoints)
                LORVIVIO.Pipeline.Automation.Common.Services.ServiceKnownTypes.Apply(endpoint);
        }

        protected override void OnOpening()
        {
            base.OnOpening();
            System.Collections.Generic.Dictionary<Uri, Binding> listenBindings = new System.Collections.Generic.Dictionary<Uri, Binding>();
            foreach (ServiceEndpoint endpoint in this.Description.Endpoints)
            {
                // Repeated at opening, so endpoints added after construction also get the known
                // types.
                LORVIVIO.Pipeline.Automation.Common.Services.ServiceKnownTypes.Apply(endpoint);
                // StartsWith("http") also matches "https", so secure endpoints get the headers as
                // well.
                if (endpoint.Binding.Scheme.StartsWith(Uri.UriSchemeHttp))
                    endpoint.Behaviors.Add(new CorsBehavior());
                // Endpoints of several contracts on one address share one binding instance, as Mono's host
                // requires for a shared listener.
                Binding shared;
                // The first endpoint seen on a URI keeps its binding; later ones take that same
                // object, so their own configured binding settings are replaced by the first
                // one's.
                if (listenBindings.TryGetValue(endpoint.ListenUri, out shared))
                    endpoint.Binding = shared;
                else
                    listenBindings.Add(endpoint.ListenUri, endpoint.Binding);
            }
        }

        /// <summary>
        /// Adds the cross-origin headers to every reply of an endpoint.
        /// </summary>
        private class CorsBehavior : IEndpointBehavior, IDispatchMessageInspector
        {
            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
            public void Validate(ServiceEndpoint endpoint) { }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                // Registered per endpoint dispatcher, so only replies of endpoints that carry this
                // behavior pass through BeforeSendReply.
                endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
            }

            public Object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                // No correlation state is needed; BeforeSendReply receives this null and ignores
                // it.
                return (null);
            }

            public void BeforeSendReply(ref Message reply, Object correlationState)
            {
                // One-way operations send no reply.
                if (null == reply)
                    return;
                HttpResponseMessageProperty property;
                // An existing property is reused, so a status code or headers set by the operation
                // survive; otherwise a new one is added.
                if (reply.Properties.ContainsKey(HttpResponseMessageProperty.Name))
                    property = (HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name];
                else
                {
                    property = new HttpResponseMessageProperty();
                    reply.Properties.Add(HttpResponseMessageProperty.Name, property);
                }
                // Any origin may call, with GET, POST or OPTIONS and the Content-Type and Accept
                // request headers.
                property.Headers.Add("Access-Control-Allow-Origin", "*");
                property.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                property.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Accept");
            }
        } // CorsBehavior
    } // CorsEnabledServiceHost
} // LORVIVIO.Pipeline.Automation.ServerHost.WCFExtensions namespace
