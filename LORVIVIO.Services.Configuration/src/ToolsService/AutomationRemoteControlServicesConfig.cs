namespace LORVIVIO.Services.Configuration.ToolsService
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml.Linq;

    using LORVIVIO.Base;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Base.OS;
    using LORVIVIO.Configuration;

    /// <summary>
    /// Extension of the <see cref="ServicesConfig"/> class that can create a server for the ToolsService::ATAS service interface.
    /// </summary>
    /// <example>
    /// This class is designed to be used in the following way:
    /// <list type="number">
    ///   <item>
    ///   Retrieve a <see cref="IServer"/> object to be able to communicate with and connect to the LogService service interface, 
    ///   which is preferable to having to deal with a raw <see cref="ServiceModel.ServiceEndpoint"/> or <see cref="ChannelFactory"/> object.
    ///   <code>
    /// IToolsConfig toolsConfig = new ToolsConfig();
    /// IContentTree contentTree = NewContentTree(toolsConfig);
    /// ILog log = new ConsoleLog();
    /// AutomationRemoteControlServicesConfig automationConfig = new AutomationRemoteControlServicesConfig(toolsConfig.ToolsConfig, log);
    /// IServer automationServer = automationConfig.DefaultServer;
    ///   </code>
    ///   </item>
    ///   <item>
    ///   Then you can use the <see cref="automationServer"/> object to create a <see cref="ClientBase&lt;IAutomationService&gt;"/> object or
    ///   a <see cref="ConfigClientBase&lt;IAutomationService&gt;"/> object which abstracts the use of the raw <see cref="ServiceEndpoint"/>.
    ///   You can create a <see cref="ConfigClientBase&lt;IAutomationService&gt;"/> object by using the following code:
    ///   <code>
    /// IAutomationService channel = automationServer.CreateChannel&lt;IAutomationService&gt;();
    /// AutomationConfigClient client = new AutomationConfigClient(channel, log);
    ///   </code>
    ///   </item>
    ///   <item>
    ///   From here on you can use the methods exposed on your new client object to access the service interface.
    ///   </item>
    /// </list>
    /// </example>
    public class AutomationRemoteControlServicesConfig : ServicesConfig<IServer>
    {
        #region Constants
        /// <summary>
        /// A Required option needs a value; that value selects the default server in place of the
        /// one named in the file.
        /// </summary>
        public static readonly LongOption DefaultServerOption = new LongOption("automationremotecontrol-server", LongOption.ArgType.Required,
            "Optional override for the tools service to connect to.");
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="AutomationRemoteControlServicesConfig"/> class using the tools config 
        /// object to retrieve the relevant config file to open.
        /// </summary>
        /// <param name="options">
        /// Command options, to retrieve relevant tools configuration and any overrides specified from the command line.
        /// </param>
        public AutomationRemoteControlServicesConfig(String toolsConfigDirectory, ICommandLineArgumentProvider options)
            : base(Path.Combine(toolsConfigDirectory, "ToolsService", "AutomationRemoteControlService", "services.xml"),
                   GetDefaultServerFromCommandOptions(options, DefaultServerOption))
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Wraps up creating a new ToolsService::ATAS instance, setting the default server as the hostname to 
        /// create the <see cref="ServiceModel.ServiceEndpoint"/> instance from.  This is mainly useful for connecting 
        /// back down the same host as the one that was defined when creating the instance of this class.
        /// </summary>
        /// <param name="hostname">hostname to create the ATAS service endpoint instance from.</param>
        /// <returns>A new <see cref="IServer"/> instance that represents the ATAS service endpoint instance.</returns>
        public IServer CreateServer(String hostname)
        {
            // Makes a server from the default server's settings but pointed at the given host, so
            // each caller can target its own machine.
            return new Server(this.DefaultServer, hostname);
        }
        #endregion // Controller Methods

        #region Abstract Method Implementations
        /// <summary>
        /// Factory method that takes the given xml for a server element and its services element and 
        /// returns a new server instance.
        /// </summary>
        /// <param name="serverElement">should match the following xml format - <![CDATA[<server name="development" host="10.11.12.13" port="8000" />]]></param>
        /// <param name="servicesElement">should match the following xml format <![CDATA[<services baseaddress="http://{host}:10102/ToolsService/atas">
        /// <service name="AutomationConfig" address="ATService" secured="true" />
        /// </services>]]></param>
        /// <returns>A new server object that is populated from the provided elements.</returns>
        protected override IServer CreateServerInstance(XElement serverElement, XElement servicesElement)
        {
            // Called by the base class for each server element read from services.xml.
            return new Server(serverElement, servicesElement, this);
        }
        #endregion // Abstract Method Implementations
    }

}
