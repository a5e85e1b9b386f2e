using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration.Exceptions;
using LORVIVIO.Services.Configuration.ServiceModel.Behaviors;
using LORVIVIO.Services.Configuration.ServiceModel.Contracts;

namespace LORVIVIO.Services.Configuration.ServiceModel
{

/// <summary>
/// Default config object service host used by all the real-time services.
/// </summary>
public class ConfigServiceHost : ServiceHost
{

    #region Fields
    /// <summary>
    /// A reference to the log that these configuration objects should use.
    /// </summary>
    private readonly ILog _log = null;

    /// <summary>
    /// A reference to the server that these configuration objects should use.
    /// </summary>
    private readonly IServer _server = null;
    #endregion Fields

    #region Constructor(s)
    /// <summary>
    /// Initialises a new instance of the <see cref="ConfigServiceHost"/> class.
    /// </summary>
    /// <param name="singletonInstance">The service instance.</param>
    /// <param name="server">
    /// A reference to the server that these configuration objects should use.
    /// </param>
    /// <param name="log">
    /// A reference to the log that these configuration objects should use.
    /// </param>
    public ConfigServiceHost(object singletonInstance, IServer server, ILog log)
        : base(singletonInstance)
    {
        // The server is not checked here. A null server fails when the host opens, either at the
        // configuration lookup or in the ConfigInstanceProvider constructor.
        _server = server;
        _log = log;
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="ConfigServiceHost"/> class.
    /// </summary>
    /// <param name="singletonInstance">The service instance.</param>
    /// <param name="server">
    /// A reference to the server that these configuration objects should use.
    /// </param>
    /// <param name="log">
    /// A reference to the log that these configuration objects should use.
    /// </param>
    /// <param name="baseAddresses">
    /// An array of base addresses (and URIs, if any) under which this service will run.
    /// </param>
    public ConfigServiceHost(object singletonInstance, IServer server, ILog log, params Uri[] baseAddresses)
        : base(singletonInstance, baseAddresses)
    {
        _server = server;
        _log = log;
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="ConfigServiceHost"/> class.
    /// </summary>
    /// <param name="serviceType">
    /// A System.Type interface representing the service type to be instantiated.
    /// </param>
    /// <param name="server">
    /// A reference to the server that these configuration objects should use.
    /// </param>
    /// <param name="log">
    /// A reference to the log that these configuration objects should use.
    /// </param>
    /// <param name="baseAddresses">
    /// An array of base addresses (and URIs, if any) under which this service will run.
    /// </param>
    public ConfigServiceHost(Type serviceType, IServer server, ILog log, params Uri[] baseAddresses)
        : base(serviceType, baseAddresses)
    {
        _server = server;
        _log = log;
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="ConfigServiceHost"/> class that logs to the
    /// application log.
    /// </summary>
    /// <param name="server">
    /// A reference to the server that these configuration objects should use.
    /// </param>
    /// <param name="singletonInstance">The service instance.</param>
    public ConfigServiceHost(IServer server, object singletonInstance)
        : this(singletonInstance, server, LogFactory.ApplicationLog)
    {
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="ConfigServiceHost"/> class that logs to the
    /// application log.
    /// </summary>
    /// <param name="server">
    /// A reference to the server that these configuration objects should use.
    /// </param>
    /// <param name="serviceType">
    /// A System.Type interface representing the service type to be instantiated.
    /// </param>
    public ConfigServiceHost(IServer server, Type serviceType)
        : this(serviceType, server, LogFactory.ApplicationLog)
    {
    }
    #endregion Constructor(s)

    #region Properties
    /// <summary>
    /// Gets a reference to the communication log for the service.
    /// </summary>
    protected ILog Log
    {
        get { return _log; }
    }

    /// <summary>
    /// Gets a reference to the server configuration settings for the service.
    /// </summary>
    protected IServer ServerConfig
    {
        get { return _server; }
    }
    #endregion Properties

    #region Virtual Methods
    /// <summary>
    /// Called when a ContractDescription that will be loaded is being initialized.
    /// </summary>
    /// <param name="contractDescription">The ContractDescription whose Behaviors is accessed.</param>
    protected virtual void CustomiseContractDescription(ContractDescription contractDescription)
    {
    }

    /// <summary>
    /// Creates the instance provider for a specific service.
    /// </summary>
    /// <param name="serviceDescription">The service description.</param>
    /// <returns>The instance provider for the service.</returns>
    protected virtual IInstanceProvider CreateInstanceProvider(ServiceDescription serviceDescription)
    {
        // Uses the host's own Description.ServiceType rather than the parameter. With a singleton
        // this is the instance's runtime type.
        return new ConfigInstanceProvider(Description.ServiceType, _server, _log);
    }

    /// <summary>
    /// Called when a ServiceEndpoint that for the current service host is being customised.
    /// </summary>
    /// <param name="endpoint">The endpoint the that is being customised.</param>
    /// <param name="contractDescription">
    /// The contract description for the contract implemented by the supplied endpoint.
    /// </param>
    protected virtual void CustomiseServiceEndpoint(ServiceEndpoint endpoint, ContractDescription contractDescription)
    {
        // Each behaviour is checked by type, so a behaviour already present is kept rather than
        // replaced. An endpoint customised twice does not get duplicates.
        if (!endpoint.EndpointBehaviors.Contains(typeof(CustomEndpointBehavior)))
        {
            endpoint.EndpointBehaviors.Add(new CustomEndpointBehavior());
        }

        if (!endpoint.EndpointBehaviors.Contains(typeof(LoggingEndpointBehavior)))
        {
            endpoint.EndpointBehaviors.Add(
                new LoggingEndpointBehavior(_log));
        }

        if (!endpoint.EndpointBehaviors.Contains(typeof(VersionValidatingBehavior)))
        {
            // The version comes from the assembly that declares the contract, not from the service
            // implementation.
            Contracts.Version version = new Contracts.Version(contractDescription.ContractType.Assembly.GetName().Version);

            VersionValidatingBehavior validator = new VersionValidatingBehavior(_log, version);
            endpoint.EndpointBehaviors.Add(validator);
            // The same validator is shared by the endpoint and the contract. Endpoints sharing one
            // contract description add it to the contract only once.
            if (endpoint.Contract.Behaviors.Find<VersionValidatingBehavior>() == null)
            {
                endpoint.Contract.Behaviors.Add(validator);
            }            
        }
    }

    /// <summary>
    /// Called when a ServiceDescription is being initialized.
    /// </summary>
    /// <param name="serviceDescription">
    /// The ServiceDescription whose Behaviors property is being customized.
    /// </param>
    protected virtual void CustomiseServiceDescription(ServiceDescription serviceDescription)
    {
        // This runs once per contract against the shared description, so only the first call
        // installs a provider behaviour.
        IInstanceProvider instanceProvider = this.CreateInstanceProvider(serviceDescription);
        if (serviceDescription.Behaviors.Find<InstanceProviderBehaviour>() == null)
        {
            serviceDescription.Behaviors.Add(
                new InstanceProviderBehaviour(instanceProvider));
        }
    }
    #endregion Virtual Methods

    #region Overriden Methods
    /// <summary>
    /// Carries out service host opening procedures.
    /// </summary>
    protected override void OnOpening()
    {
        // Holds the contracts already handled, including their base interfaces, so none is
        // configured twice.
        ISet<Type> processedTypes = new HashSet<Type>();

        foreach (ContractDescription contract in this.ImplementedContracts.Values)
        {
            if (processedTypes.Contains(contract.ContractType))
            {
                continue;
            }

            // Every implemented contract must have server configuration. A missing one aborts
            // opening.
            IService service = _server.GetService(contract.ContractType);
            if (service == null)
            {
                string baseMsg = "Missing service configuration.";
                throw new ServiceTypeNotFoundException(baseMsg, contract.ContractType.FullName);
            }

            CustomiseContractDescription(contract);

            foreach (ServiceEndpoint endpoint in service.Endpoints)
            {
                // Behaviours are added before the endpoint joins the description, so they are in
                // place when the host builds its dispatchers.
                CustomiseServiceEndpoint(endpoint, contract);
                this.AddServiceEndpoint(endpoint);
            }

            foreach (IServiceBehavior serviceBehaviour in service.ServiceBehaviours)
            {
                // A behaviour collection holds one behaviour per type and throws on a duplicate.
                // Configured behaviours therefore replace any of the same type, for example ones
                // from attributes.
                IServiceBehavior existingBehaviour = this.Description.Behaviors.FirstOrDefault(item => item.GetType() == serviceBehaviour.GetType());
                if (existingBehaviour != null)
                {
                    this.Description.Behaviors.Remove(existingBehaviour);
                }
                this.Description.Behaviors.Add(serviceBehaviour);
            }

            CustomiseServiceDescription(this.Description);

            processedTypes.Add(contract.ContractType);
            // Marks every interface the contract inherits, so a derived contract's bases are
            // skipped if they come later. A base listed earlier is still configured on its own.
            AddImplementedTypes(contract.ContractType, processedTypes);
        }

        // Runs last so the base sees all endpoints and behaviours added above.
        base.OnOpening();
    }
    #endregion Overriden Methods

    #region Private Methods
    private void AddImplementedTypes(Type type, ISet<Type> processedTypes)
    {
        // The interface graph has no cycles, so the recursion ends. Repeated interfaces are
        // ignored by the set.
        foreach (Type interfaceType in type.GetInterfaces())
        {
            processedTypes.Add(interfaceType);
            AddImplementedTypes(interfaceType, processedTypes);
        }
    }
    #endregion Private Methods
}

} // LORVIVIO.Services.Configuration.ServiceModel namespace
