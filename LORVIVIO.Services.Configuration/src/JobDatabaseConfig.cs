namespace LORVIVIO.Services.Configuration
{
    using System;
    using System.IO;

    using LORVIVIO.Base;
    using LORVIVIO.Base.IO;
    using LORVIVIO.Base.OS;
    using LORVIVIO.Configuration;

    /// <summary>
    /// Configuration class for the job database service.
    /// </summary>
    public class JobDatabaseConfig : ServicesConfig<IDatabaseServer>
    {
        #region Constants

        /// <summary>
        /// Configuration filename; within automation config 'services' directory.
        /// </summary>
        private const string ConfigFilename = "jobdatabase.xml";

        /// <summary>
        /// Service endpoint override command argument.
        /// </summary>
        public static readonly LongOption DefaultServerOption =
            new LongOption("jobdatabase-server", LongOption.ArgType.Optional,
                "Optional override for the job database service to connect to.");

        #endregion
        #region Constructor(s)
        /// <summary>
        /// Constructor; from <see cref="IAutomationConfig"/>.
        /// </summary>
        public JobDatabaseConfig(ITypedServiceProvider serviceProvider)
            : base(Path.Combine(
                serviceProvider.GetService<IAutomationConfig>().FullPathConfigDirectory(),
                "services", ConfigFilename), GetDefaultServerFromCommandOptions(serviceProvider.GetService<ICommandLineArgumentProvider>(),
                             DefaultServerOption))
        {
        }

        /// <summary>
        /// Constructor; from <see cref="IAutomationConfig"/>.
        /// </summary>
        public JobDatabaseConfig(ITypedServiceProvider serviceProvider, String server)
            : base(Path.Combine(
                serviceProvider.GetService<IAutomationConfig>().FullPathConfigDirectory(),
                "services", ConfigFilename), server)
        {
        }

        /// <summary>
        /// Constructor; from <see cref="IAutomationConfig"/>.
        /// </summary>
        public JobDatabaseConfig(LORVIVIO.Base.Logging.ILog log, IProject project, string automationBranch = null)
            : base(Path.Combine(AutomationConfig.GetAutomationConfig(log, project, automationBranch).FullPathConfigDirectory(),
                "services", ConfigFilename))
        {
        }

        /// <summary>
        /// Factory method for creating a new service instance (from the appropriate
        /// configuration element).
        /// </summary>
        /// <param name="serverElement"></param>
        /// <param name="servicesElement"></param>
        /// <returns></returns>
        protected override IDatabaseServer
        CreateServerInstance(System.Xml.Linq.XElement serverElement,
            System.Xml.Linq.XElement servicesElement)
        {
            // Hands this config object to the server so the server can read back from the services
            // config that created it. The job database uses the plain database server, so the
            // cache refresh rate read by the deployment server does not apply here.
            return (new DatabaseServer(serverElement, servicesElement, this));
        }
        #endregion Constructor(s)
    }

} // LORVIVIO.Services.Configuration namespace
