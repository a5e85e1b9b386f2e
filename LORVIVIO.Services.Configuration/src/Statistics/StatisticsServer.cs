namespace LORVIVIO.Services.Configuration.Statistics
{
    using System.Xml.Linq;

    /// <summary>
    /// Tool-statistics server read from the statistics services configuration file.
    /// </summary>
    public class StatisticsServer : DatabaseServer, IStatisticsServer
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="StatisticsServer"/> class from its server
        /// element and the services element of the configuration file.
        /// </summary>
        /// <param name="serverElement">The server element.</param>
        /// <param name="servicesElement">The services element.</param>
        /// <param name="wcfConfigProvider">The bindings and behaviours of the configuration file.</param>
        public StatisticsServer(XElement serverElement, XElement servicesElement, IWcfConfigProvider wcfConfigProvider)
            : base(serverElement, servicesElement, wcfConfigProvider)
        {
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Services.Configuration.Statistics namespace
