namespace LORVIVIO.Services.Configuration.Statistics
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
    /// Extension of the <see cref="ServicesConfig"/> class that can create a server for the Statistics::LORVIVIOStatisticsMisc service interface.
    /// </summary>
    /// <example>
    /// This class is designed to be used in the following way:
    /// <list type="number">
    ///   <item>
    ///   Retrieve a <see cref="IServer"/> object to be able to communicate with and connect to the Statistics::LORVIVIOStatisticsMisc service interface, 
    ///   which is preferable to having to deal with a raw <see cref="ServiceModel.ServiceEndpoint"/> or <see cref="ChannelFactory"/> object.
    ///   <code>
    /// IToolsConfig toolsConfig = new ToolsConfig();
    /// ILog log = new ConsoleLog();
    /// StatisticsConfig statisticsConfig = new StatisticsConfig(toolsConfig.ToolsConfig);
    /// IServer statisticsServer = statisticsConfig.DefaultServer;
    ///   </code>
    ///   </item>
    ///   <item>
    ///   Then you can use the <see cref="statisticsServer"/> object to create a <see cref="ClientBase&lt;IRSGStatisticsMisc&gt;"/> object or
    ///   a <see cref="ConfigClientBase&lt;IRSGStatisticsMisc&gt;"/> object which abstracts the use of the raw <see cref="ServiceEndpoint"/>.
    ///   You can create a <see cref="ConfigClientBase&lt;IRSGStatisticsMisc&gt;"/> object by using the following code:
    ///   <code>
    /// IRSGStatisticsMisc channel = statisticsServer.CreateChannel&lt;IRSGStatisticsMisc&gt;();
    /// StatisticsClient client = new StatisticsClient(channel, log);
    ///   </code>
    ///   </item>
    ///   <item>
    ///   From here on you can use the methods exposed on your new client object to access the service interface.
    ///   </item>
    /// </list>
    /// </example>
    public class StatisticsConfig : ServicesConfig<IStatisticsServer>
    {
        #region Constants
        /// <summary>
        /// Command option description that defines the statistics-server override.
        /// </summary>
        public static readonly LongOption DefaultServerOption = 
            new LongOption("statistics-server", LongOption.ArgType.Required,
                           "Optional override for the statistics service to connect to.");

        /// <summary>
        /// The name of the Statistics service configuration file.
        /// </summary>
        private const String ConfigFilename = "statistics.xml";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="StatisticsConfig"/> class using the tools config object to 
        /// retrieve the relevant config file to open.
        /// </summary>
        /// <param name="options">
        /// Command options, to retrieve relevant tools configuration and any overrides specified from the command line.
        /// </param>
        public StatisticsConfig(CommandOptions options)
            : base(Path.Combine(options.Config.ToolsConfigDirectory, "services", ConfigFilename),
                   GetDefaultServerFromCommandOptions(options, DefaultServerOption))
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="StatisticsConfig"/> class using the tools config object to 
        /// retrieve the relevant config file to open.
        /// </summary>
        /// <param name="config">Tools configuration object to retrieve the tools directory from.</param>
        public StatisticsConfig(IToolsConfig config)
            : base(Path.Combine(config.ToolsConfigDirectory, "services", ConfigFilename))
        {
        }
        #endregion // Constructor(s)

        #region Abstract Method Implementations
        /// <summary>
        /// Factory method that takes the given xml for a server element and its services element and 
        /// returns a new server instance.
        /// </summary>
        /// <param name="serverElement">should match the following xml format <![CDATA[<database name="development" host="{db-server}" port="3672" instanceName="{instance}" driver="SQL" server="{db-server}\{instance}" database="Statistics_EI2_R3" />]]></param>
        /// <param name="servicesElement">should match the following xml format <![CDATA[<services baseaddress="http://{db-server}:{port}/LORVIVIO.Statistics.Misc/binary">
        /// <service name="GetKeywords" address="GetKeywords" secured="true" />
        /// <service name="SaveKeywords" address="SaveKeywords" secured="true" />
        /// <service name="DeleteKeywords" address="DeleteKeywords" secured="true" />
        /// </services>]]></param>
        /// <returns>A new server object that is populated from the provided elements.</returns>
        protected override IStatisticsServer CreateServerInstance(XElement serverElement, XElement servicesElement)
        {
            // Statistics servers are database servers, so the element carries database attributes
            // as well as the host and port.
            return new StatisticsServer(serverElement, servicesElement, this);
        }
        #endregion // Abstract Method Implementations
    }
}
