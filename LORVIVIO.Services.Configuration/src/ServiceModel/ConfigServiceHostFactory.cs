using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Threading;
using System.Web;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;

namespace LORVIVIO.Services.Configuration.ServiceModel
{

/// <summary>
/// Default config object service host factory that must be used by both the web facing services.
/// </summary>
/// <remarks>
/// When inheriting from this class the no default constructor is provided on the base class so the
/// base constructor must be specified yourself.
/// </remarks>
public class ConfigServiceHostFactory<T> : ServiceHostFactory
    where T : IServer
{

    /// <summary>
    /// Static members of a generic class exist once per closed type. Each T has its own
    /// bootstrapper, host count and tools config.
    /// </summary>
    private static readonly IISLogFactoryBootstrapper _logFactoryBootstrapper;

    /// <summary>
    /// The count of running session host instances.
    /// </summary>
    private static int _numActiveSessionHosts;

    /// <summary>
    /// Runs once per T before first use. Under IIS the tools config is rooted at the application's
    /// physical path.
    /// </summary>
    static ConfigServiceHostFactory()
    {
        IToolsConfig toolsConfig;

        if (IsRunningUnderIIS)
        {
            toolsConfig = new ToolsConfig(HttpRuntime.AppDomainAppPath);
        }
        else
        {
            toolsConfig = new ToolsConfig();
        }

        // The log files are written to the tools log directory.
        string defaultRoot = toolsConfig.ToolsLogsDirectory;
        ToolsConfig = toolsConfig;
        _logFactoryBootstrapper = new IISLogFactoryBootstrapper(defaultRoot);
    }

    #region Constructor(s)
    /// <summary>
    /// Initialises a new instance of the <see cref="ConfigServiceHostFactory{T}"/> class.
    /// </summary>
    /// <param name="server">The server that all the service hosts are using.</param>
    protected ConfigServiceHostFactory(T server)
    {
        // A single log is shared by the factory. Each host gets its own log in CreateServiceHost.
        this.Log = LogFactory.CreateUniversalLog("ServiceHostFactory", true);

        this.Server = server;
    }
    #endregion Constructor(s)

    #region Properties
    /// <summary>
    /// Gets a reference to the tools config system.
    /// </summary>
    public static IToolsConfig ToolsConfig { get; }

    /// <summary>
    /// The log file that this service host is using.
    /// </summary>
    protected ILog Log { get; }

    /// <summary>
    /// The data server config object.
    /// </summary>
    protected T Server { get; }

    /// <summary>
    /// Determines whether the service is running under IIS.
    /// </summary>
    protected static bool IsRunningUnderIIS
    {
        // AppDomainAppId is null outside an ASP.NET application domain.
        get { return HttpRuntime.AppDomainAppId != null; }
    }
    #endregion Properties

    #region Methods
    /// <summary>
    /// Returns the server based on the default settings in the app config file.
    /// </summary>
    /// <remarks>
    /// This method throws a ArgumentException if the server doesn't exist in the configuration.
    /// </remarks>
    protected static T GetServerFromAppSettings(IServicesConfig<T> servicesConfig, string serverNameOverride = null)
    {
        if (!IsRunningUnderIIS)
        {
            throw new NotSupportedException(
                "Using the application config to determine the default server is not supported in non-IIS applications.");
        }

        T serverConfig;
        // The override wins over the "server" app setting. When both are absent the
        // configuration's default server is used.
        string defaultServer = GetServerName(serverNameOverride);
        if (defaultServer != null)
        {
            serverConfig = servicesConfig.GetServerByName(defaultServer);
        }
        else
        {
            serverConfig = servicesConfig.DefaultServer;
        }

        // Thrown both for an unknown name and for a missing default server.
        if (serverConfig == null)
        {
            throw new ArgumentException("Specified server doesn't exist in the configuration.");
        }

        return serverConfig;
    }

    private static string GetServerName(string serverNameOverride)
    {
        // Try the app settings element.
        string serverName = ConfigurationManager.AppSettings["server"];

        // Always return the override if it is specified.
        return serverNameOverride ?? serverName;
    }

    /// <summary>
    /// Initialises the logging system.
    /// </summary>
    protected static void InitialiseForIIS(string appName)
    {
        if (!IsRunningUnderIIS)
        {
            return;
        }

        // A missing "server" setting passes null to the bootstrapper.
        string serverName = ConfigurationManager.AppSettings["server"];

        string logLevelValue = ConfigurationManager.AppSettings["loglevel"];
        LogLevel? logLevel = null;

        LogLevel logLevelValueParsed;
        // A null or unrecognised value leaves the level null. The parse is case-sensitive and also
        // accepts numeric strings, even undefined ones.
        if (Enum.TryParse(logLevelValue, out logLevelValueParsed))
        {
            logLevel = logLevelValueParsed;
        }

        _logFactoryBootstrapper.Initialise(appName, serverName, logLevel);
    }
    #endregion Methods

    /// <summary>
    /// Conditionally attaches a debugger.
    /// </summary>
    [Conditional("DEBUG")]
    private static void AttachDebugger()
    {
        // Launches a debugger when none is attached, otherwise breaks into the attached one. Calls
        // compile away unless the caller defines DEBUG.
        if (!Debugger.IsAttached)
        {
            Debugger.Launch();
        }
        else
        {
            Debugger.Break();
        }
    }

    /// <summary>
    /// Creates an instance of the ServiceHost class with base address preloading.
    /// </summary>
    /// <param name="serviceType">A Type object representing the service type to be instantiated.</param>
    /// <param name="baseAddresses">Base addresses that the service endpoints use.</param>
    /// <returns>A new ConfigServiceHost created for the configuration.</returns>
    protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
    {
        this.Log.Message("Creating new instance of the '{0}' service for the '{1}' server.", serviceType.Name, this.Server.Name);

        // Each host gets a log named after the full name of its service type.
        ILog serviceLog = LogFactory.CreateUniversalLog(serviceType.FullName, true);
        ConfigServiceHost serviceHost = new ConfigServiceHost(serviceType, this.Server, serviceLog, baseAddresses);

        // Both handlers unsubscribe on their first call, so each host changes the count once up
        // and once down.
        serviceHost.Opening += ServiceHost_Opening;
        serviceHost.Closing += ServiceHost_Closing;
            
        return serviceHost;
    }

    /// <summary>
    /// Event that is triggered when a <see cref="ServiceHost"/> starts closing.
    /// </summary>
    /// <param name="sender">The service host that is closing.</param>
    /// <param name="e">Event arguments.</param>
    protected void ServiceHost_Closing(object sender, EventArgs e)
    {
        if (sender is ServiceHost serviceHost)
        {
            serviceHost.Closing -= this.ServiceHost_Closing;
            // Only ServiceHost senders are counted, which matches how the count is raised.
            Interlocked.Decrement(ref _numActiveSessionHosts);
        }

        // IIS will keep the w3wp process alive for some time after the last ServiceHost gets shut
        // down. If we get a new request while that is the case we can't assume that our DLLs are
        // loaded and the startup constructors will be ignored, so do as much as possible in the
        // CreateServiceHost method (which gets called for each request) instead.
        // 
        // But it is good practice to clean up resources used by the process when we can, and during
        // very busy times, where IIS restarts several times during the same period, the overhead
        // adds up.
        if (_numActiveSessionHosts == 0 && IsRunningUnderIIS)
        {
            // This can run several times in one process, whenever the count falls back to zero
            // after hosts have opened again.
            OnIisShutdown();
        }
    }

    /// <summary>
    /// Allows derived classes to do any clean-up after the last ServiceHost has shut down.
    /// </summary>
    /// <remarks>
    /// This method is called once the last ServiceHost closes, but can't assume that none will happen
    /// again before the process is killed and potentially restarted. This is merely a chance to do
    /// some clean-up and save resources during busy times.
    /// </remarks>
    protected virtual void OnIisShutdown()
    {
        // Overrides should call this base method to keep the logging shutdown.
        if (_logFactoryBootstrapper != null)
        {
            _logFactoryBootstrapper.Shutdown();
        }
    }

    /// <summary>
    /// Event that is triggered when a <see cref="ServiceHost"/> starts opening.
    /// </summary>
    /// <param name="sender">The service host that is opening.</param>
    /// <param name="e">Event arguments.</param>
    protected void ServiceHost_Opening(object sender, EventArgs e)
    {
        if (sender is ServiceHost serviceHost)
        {
            serviceHost.Opening -= this.ServiceHost_Opening;
            // The count rises when opening starts, not after the open succeeds.
            Interlocked.Increment(ref _numActiveSessionHosts);
        }
    }
}
} // LORVIVIO.Services.Configuration.ServiceModel namespace
