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
    /// ToolsServiceConfig toolsServiceConfig = new ToolsServiceConfig(toolsConfig.ToolsConfig, log);
    /// IServer toolsServiceServer = toolsServiceConfig.DefaultServer;
    ///   </code>
    ///   </item>
    ///   <item>
    ///   Then you can use the <see cref="toolsServiceServer"/> object to create a <see cref="ClientBase&lt;IATService&gt;"/> object or
    ///   a <see cref="ConfigClientBase&lt;IATService&gt;"/> object which abstracts the use of the raw <see cref="ServiceEndpoint"/>.
    ///   You can create a <see cref="ConfigClientBase&lt;IATService&gt;"/> object by using the following code:
    ///   <code>
    /// IATService channel = toolsServiceServer.CreateChannel&lt;IATService&gt;();
    /// ATServiceExtensions client = new ATServiceExtensions(channel, log);
    ///   </code>
    ///   </item>
    ///   <item>
    ///   From here on you can use the methods exposed on your new client object to access the service interface.
    ///   </item>
    /// </list>
    /// </example>
    public class ToolsServiceConfig : ServicesConfig<IServer>
    {
        #region Constants
        /// <summary>
        /// Command option description that defines the tools-service-server override.
        /// </summary>
        public static readonly LongOption DefaultServerOption = new LongOption("tools-service-server", LongOption.ArgType.Required,
            "Optional override for the tools service to connect to.");

        /// <summary>
        /// The name of the tools service configuration file.
        /// </summary>
        private const string ConfigFilename = "ToolsService.xml";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ToolsServiceConfig"/> class using the tools config object to 
        /// retrieve the relevant config file to open.
        /// </summary>
        /// <param name="options">
        /// Command options, to retrieve relevant tools configuration and any overrides specified from the command line.
        /// </param>
        public ToolsServiceConfig(CommandOptions options)
            : base(Path.Combine(options.Config.ToolsConfigDirectory, "services", ConfigFilename),
                   GetDefaultServerFromCommandOptions(options, DefaultServerOption))
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ToolsServiceConfig"/> class using the tools config directory.
        /// </summary>
        /// <param name="toolsConfigDirectory">The tools configuration directory.</param>
        /// <param name="options">
        /// Command options, to retrieve relevant tools configuration and any overrides specified from the command line.
        /// </param>
        public ToolsServiceConfig(String toolsConfigDirectory, ICommandLineArgumentProvider options)
            : base(Path.Combine(toolsConfigDirectory, "services", ConfigFilename),
                   GetDefaultServerFromCommandOptions(options, DefaultServerOption))
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Creates a new instance of the <see cref="IATService"/> configuration server.
        /// </summary>
        public IServer CreateServerInstance()
        {
            // Returns a new Server built from the current default server, so callers do not share
            // that instance.
            return new Server(this.DefaultServer);
        }
        #endregion // Controller Methods

        #region Abstract Method Implementations
        /// <summary>
        /// Factory method that takes the given xml for a server element and its services element and 
        /// returns a new server instance.
        /// </summary>
        /// <param name="serverElement">should match the following xml format - <![CDATA[<server name="development" host="10.11.12.13" port="8000" />]]></param>
        /// <param name="servicesElement">should match the following xml format <![CDATA[<services baseaddress="http://{host}:10102/ToolsService/atas">
        /// <service name="SaveAction" address="SaveAction" secured="true" />
        /// <service name="SaveRestAction" address="SaveRest" secured="true" />
        /// <service name="LoadAction" address="LoadAction" secured="true" />
        /// <service name="LoadSequence" address="LoadSequence" secured="true" />
        /// <service name="LoadAllActions" address="LoadAllAction" secured="true" />
        /// <service name="LoadAllRestActions" address="LoadAllRest" secured="true" />
        /// <service name="LoadAllActiveActions" address="LoadAllAction" secured="true" />
        /// <service name="ArchiveAction" address="ArchiveAction" secured="true" />
        /// </services>]]></param>
        /// <returns>New server instance from the given xml.</returns>
        protected override IServer CreateServerInstance(XElement serverElement, XElement servicesElement)
        {
            // Called by the base class for each server element read from ToolsService.xml.
            return new Server(serverElement, servicesElement, this);
        }
        #endregion // Abstract Method Implementations
    }
}
