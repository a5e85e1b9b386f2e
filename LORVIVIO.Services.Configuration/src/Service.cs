/*
 * Builds a WCF service description from configuration, either from an XML element or by copying
 * another IService. The XML constructor looks up the contract type by name and assembly, gets
 * service behaviours from the IWcfConfigProvider, and creates one ServiceEndpoint per
 * Endpoints/Endpoint child, with addresses substituted through the given environment. Endpoint
 * creation runs between Push and Pop on that environment, with service_name and instance_id added
 * for it. The copy constructors give the copy a new instance id, reuse each endpoint's contract
 * and binding, and rewrite only the address. GetEndpoint and RemoveEndpoint then work on the
 * resulting endpoint list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Services.Configuration.Exceptions;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// Service (host) detail.
    /// </summary>
    public class Service :
        IService
    {
        #region Member Data

        /// <summary>
        /// Service behaviours come from the provider in the XML constructor; the copy constructors
        /// put the source's behaviours into a new list.
        /// </summary>
        private readonly IEnumerable<IServiceBehavior> _serviceBehaviours;

        private readonly Type _contractType;

        private readonly IList<ServiceEndpoint> _endpoints;

        /// <summary>
        /// A fresh Guid is made for each Service object; it is the instance_id substitution value
        /// for XML endpoints and is swapped into endpoint paths by the single-argument copy
        /// constructor.
        /// </summary>
        private readonly Guid _instanceId;

        private readonly String _name;

        #endregion // Member Data

        #region Constructor(s)

        /// <summary>
        /// Constructor; from an XElement element.
        /// </summary>
        public Service(XElement serviceElement, LORVIVIO.Base.IEnvironment environment, IWcfConfigProvider wcfConfigProvider)
        {
            this._instanceId = Guid.NewGuid();
            this._name = serviceElement.Element("Name").Value;

            string serviceContractName = serviceElement.Element("Contract").Value;
            string serviceAssemblyName = serviceElement.Element("Assembly").Value;
            string serviceContractByName = String.Format("{0},{1}", serviceContractName, serviceAssemblyName);
            // The contract is resolved from an assembly-qualified name such as
            // "Ns.IOrders,Ns.Contracts"; Type.GetType(string) returns null rather than throwing
            // when the type cannot be found, which the next line turns into an exception.
            this._contractType = Type.GetType(serviceContractByName);
            if (this._contractType == null)
                throw new ServiceTypeNotFoundException(String.Format("Cannot find type {0}.", serviceContractByName), serviceContractByName);
            // One contract description is built from the resolved type and shared by every
            // endpoint created below.
            ContractDescription contractDescription = ContractDescription.GetContract(this._contractType);

            // Service Behaviour Configuration
            string serviceBehaviourConfigurationName = String.Empty;
            
            // The behaviour configuration element is optional; when it is absent, an empty name is
            // passed to the provider.
            XElement serviceBehaviourElement = (serviceElement.Element("BehaviourConfiguration"));
            if (serviceBehaviourElement != null)
                serviceBehaviourConfigurationName = serviceBehaviourElement.Value;
            this._serviceBehaviours = wcfConfigProvider.GetServiceBehaviours(serviceBehaviourConfigurationName);

            // Endpoints
            LORVIVIO.Base.IEnvironment endpointEnvironment = environment;
            // The two keys added next exist only between this Push and the Pop after the loop,
            // during which every endpoint address and binding configuration name is substituted.
            endpointEnvironment.Push();
            // An address written with $(service_name) or $(instance_id) resolves to this service's
            // name and its new Guid.
            endpointEnvironment.Add("service_name", this._name);
            endpointEnvironment.Add("instance_id", this._instanceId.ToString());
            this._endpoints = new List<ServiceEndpoint>();
            // The XPath is relative to the service element; with no matching Endpoint children the
            // service ends up with an empty endpoint list.
            foreach (XElement endpointElement in serviceElement.XPathSelectElements("Endpoints/Endpoint"))
            {
                ServiceEndpoint endpoint = CreateServiceEndpoint(endpointElement, endpointEnvironment, wcfConfigProvider, contractDescription);
                this._endpoints.Add(endpoint);
            }
            endpointEnvironment.Pop();
        }

        /// <summary>
        /// Constructor; from an existing Service object However, change the Address in the endpoints to the specified address
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        internal Service(IService service, Uri address)
        {
            this._instanceId = Guid.NewGuid();
            this._name = service.Name;
            this._contractType = service.ContractType;
            this._serviceBehaviours = new List<IServiceBehavior>(service.ServiceBehaviours);

            this._endpoints = new List<ServiceEndpoint>();
            foreach (ServiceEndpoint endpoint in service.Endpoints)
            {
                // Every endpoint gets the same full address, whatever its original address was;
                // only contract and binding are carried over.
                EndpointAddress endpointAddress = new EndpointAddress(address);
                ServiceEndpoint newEndpoint = new ServiceEndpoint(
                    endpoint.Contract,
                    endpoint.Binding,
                    endpointAddress);
                this._endpoints.Add(newEndpoint);
            }
        }

        /// <summary>
        /// Constructor; from an existing Service object However, change the Address in the endpoints to the specified hostname
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        internal Service(IService service, String address)
        {
            this._instanceId = Guid.NewGuid();
            this._name = service.Name;
            this._contractType = service.ContractType;
            this._serviceBehaviours = new List<IServiceBehavior>(service.ServiceBehaviours);

            this._endpoints = new List<ServiceEndpoint>();
            foreach (ServiceEndpoint endpoint in service.Endpoints)
            {
                UriBuilder uri = new UriBuilder(endpoint.Address.Uri) { Host = address };
                EndpointAddress endpointAddress = new EndpointAddress(uri.Uri);
                ServiceEndpoint newEndpoint = new ServiceEndpoint(
                    endpoint.Contract,
                    endpoint.Binding,
                    endpointAddress);
                this._endpoints.Add(newEndpoint);
            }
        }

        /// <summary>
        /// Constructor; from an existing Service object However, change the Address in the endpoints to the specified hostname
        /// </summary>
        /// <param name="service"></param>
        /// <param name="address"></param>
        /// <param name="port"></param>
        internal Service(IService service, String address, int port )
        {
            this._instanceId = Guid.NewGuid();
            this._name = service.Name;
            this._contractType = service.ContractType;
            this._serviceBehaviours = new List<IServiceBehavior>(service.ServiceBehaviours);

            this._endpoints = new List<ServiceEndpoint>();
            foreach (ServiceEndpoint endpoint in service.Endpoints)
            {
                UriBuilder uri = new UriBuilder(endpoint.Address.Uri) { Host = address, Port = port };
                EndpointAddress endpointAddress = new EndpointAddress(uri.Uri);
                ServiceEndpoint newEndpoint = new ServiceEndpoint(
                    endpoint.Contract,
                    endpoint.Binding,
                    endpointAddress);
                this._endpoints.Add(newEndpoint);
            }
        }

        internal Service(IService service )
        {
            this._instanceId = Guid.NewGuid();
            this._name = service.Name;
            this._contractType = service.ContractType;
            this._serviceBehaviours = new List<IServiceBehavior>(service.ServiceBehaviours);

            this._endpoints = new List<ServiceEndpoint>();
            foreach (ServiceEndpoint endpoint in service.Endpoints)
            {
                UriBuilder uri = new UriBuilder(endpoint.Address.Uri);
                // The source's instance id, in its default Guid text form, is replaced by this
                // copy's new id anywhere in the path; a path that does not contain the old id is
                // left unchanged.
                uri.Path = uri.Path.Replace(service.InstanceId.ToString(), this._instanceId.ToString());
                EndpointAddress endpointAddress = new EndpointAddress(uri.Uri);
                ServiceEndpoint newEndpoint = new ServiceEndpoint(
                    endpoint.Contract,
                    endpoint.Binding,
                    endpointAddress);
                this._endpoints.Add(newEndpoint);
            }
        }

        #endregion // Constructor(s)

        #region IService Interface

        public Type ContractType
        {
            get { return this._contractType; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<ServiceEndpoint> Endpoints
        {
            get { return this._endpoints; }
        }

        /// <summary>
        /// 
        /// </summary>
        public Guid InstanceId
        {
            get { return this._instanceId; }
        }

        /// <summary>
        /// 
        /// </summary>
        public String Name
        {
            get { return this._name; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<IServiceBehavior> ServiceBehaviours
        {
            get { return this._serviceBehaviours; }
        }
        
        /// <summary>
        /// Endpoints are matched on their listen URI scheme with an ordinal, case-sensitive
        /// comparison; the first match in list order is returned, and an ArgumentException is
        /// thrown when none match.
        /// </summary>
        public ServiceEndpoint GetEndpoint(String uriScheme)
        {
            IList<ServiceEndpoint> endpoints =
                                    new List<ServiceEndpoint>();

            foreach (ServiceEndpoint endpoint in this._endpoints)
            {
                if (endpoint.ListenUri.Scheme == uriScheme)
                    endpoints.Add(endpoint);
            }

            if (!endpoints.Any())
                throw (new ArgumentException("uriScheme not found"));

            return (endpoints.First());
        }

        /// <summary>
        /// Removes the first endpoint equal to the argument from this service's list; if none is
        /// found, nothing changes and no error is raised.
        /// </summary>
        public void RemoveEndpoint(ServiceEndpoint endpoint)
        {
            this._endpoints.Remove(endpoint);
        }
        
        #endregion // IService Interface
        
        #region Private Methods / Types
        
        private ServiceEndpoint CreateServiceEndpoint(XElement endpointElement, LORVIVIO.Base.IEnvironment servicesEnvironment, 
            IWcfConfigProvider wcfConfigProvider, ContractDescription contractDescription)
        {
            // Address
            XElement addressElement = endpointElement.Element("Address");
            // The Address element is required; its text is run through the environment so
            // placeholders such as $(server_host) are replaced before the EndpointAddress is
            // built.
            String endpointAddress = servicesEnvironment.Subst(addressElement.Value);
            
            // Binding
            XElement bindingElement = endpointElement.Element("Binding");
            String bindingConfigurationName = String.Empty;
            XElement bindingConfigurationElement = endpointElement.Element("BindingConfiguration");
            if (bindingConfigurationElement != null)
                bindingConfigurationName = servicesEnvironment.Subst(bindingConfigurationElement.Value);
            // The Binding element is required; its value and the optional configuration name
            // together select the binding from the provider.
            Binding binding = wcfConfigProvider.GetBinding(bindingElement.Value, bindingConfigurationName);

            // Endpoint Behaviour
            string endpointBehaviourConfigurationName = string.Empty;
            var endpointBehaviourElement = (endpointElement.Element("BehaviourConfiguration"));
            if (endpointBehaviourElement != null)
                endpointBehaviourConfigurationName = endpointBehaviourElement.Value;
            // When BehaviourConfiguration is absent, an empty name is passed to the provider.
            IEnumerable<IEndpointBehavior> endpointBehaviours = wcfConfigProvider.GetEndpointBehaviours(endpointBehaviourConfigurationName);
            
            // Create the endpoint.
            EndpointAddress ea = new EndpointAddress(
                endpointAddress);
            // The endpoint is built first and the behaviours are then added to its
            // EndpointBehaviors collection in the order the provider returns them.
            ServiceEndpoint serviceEndpoint = new ServiceEndpoint(
                contractDescription,
                binding,
                ea);

            // Add our endpoint behaviours
            foreach (IEndpointBehavior endpointBehaviour in endpointBehaviours)
                serviceEndpoint.EndpointBehaviors.Add(endpointBehaviour);

            return (serviceEndpoint);
        }

        #endregion // Private Methods / Types
    }

} // LORVIVIO.Services.Configuration namespace
