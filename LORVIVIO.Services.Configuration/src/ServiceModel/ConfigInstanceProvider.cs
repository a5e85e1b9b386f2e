using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration.ServiceModel.Behaviors;

namespace LORVIVIO.Services.Configuration.ServiceModel
{

/// <summary>
/// Default config object instance provider for the services.
/// </summary>
/// <remarks>
/// This instance provider is used by the ConfigServiceHost to create the instance providers for
/// each of the endpoints. The instances are created by passing the server and the log to the
/// constructor of the service type.
/// </remarks>
public class ConfigInstanceProvider : IInstanceProvider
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

    /// <summary>
    /// A type object defining the service object whose instance provider is being used.
    /// </summary>
    private readonly Type _serviceType;
    #endregion Fields

    #region Constructor(s)
    /// <summary>
    /// Initialises a new instance of the <see cref="ConfigInstanceProvider"/> class.
    /// </summary>
    /// <param name="server">
    /// A reference to the server that these configuration objects should use.
    /// </param>
    /// <param name="log">
    /// A reference to the log that these configuration objects should use.
    /// </param>
    public ConfigInstanceProvider(Type serviceType, IServer server, ILog log)
    {
        // Only the server is checked. A null log or service type is stored as given, and a null
        // log is passed on to the service constructor.
        if (server == null)
        {
            throw new ArgumentNullException("server");
        }

        _log = log;
        _server = server;
        _serviceType = serviceType;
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

    /// <summary>
    /// Gets a Type object defining the service object whose instance provider is being used.
    /// </summary>
    protected Type ServiceType
    {
        get { return _serviceType; }
    }
    #endregion Properties

    #region IInstanceProvider Implementation
    /// <summary>
    /// Returns the instance of the service object that corresponds to a Message that triggered the
    /// creation of a new InstanceContext.
    /// </summary>
    /// <param name="instanceContext">The current InstanceContext object.</param>
    /// <param name="message">The Message that triggered the creation of a new InstanceContext.</param>
    /// <returns>Service object.</returns>
    public object GetInstance(InstanceContext instanceContext, Message message)
    {
        // The message plays no part. Every new instance context gets a fresh service object, built
        // the same way.
        return GetInstance(instanceContext);
    }

    /// <summary>
    /// Returns a service object given the specified InstanceContext object.
    /// </summary>
    /// <param name="instanceContext">The current InstanceContext object.</param>
    /// <returns>A user-defined service object.</returns>
    /// <remarks>
    /// This method creates the instance of the service object by calling the constructor of the
    /// service type that takes the server and the log objects, injecting them into the instance.
    /// </remarks>
    public virtual object GetInstance(InstanceContext instanceContext)
    {
        // The service type must have a public constructor taking the server and then the log, or
        // Activator throws MissingMethodException. This method is virtual so derived providers can
        // build instances another way using the protected properties.
        return Activator.CreateInstance(_serviceType, _server, _log);
    }

    /// <summary>
    /// Called when an InstanceContext object recycles a service object.
    /// </summary>
    /// <param name="instanceContext">The service's InstanceContext object.</param>
    /// <param name="instance">The service object to be recycled.</param>
    public void ReleaseInstance(InstanceContext instanceContext, object instance)
    {
    }
    #endregion IInstanceProvider Implementation
}

} // LORVIVIO.Services.Configuration.ServiceModel namespace
