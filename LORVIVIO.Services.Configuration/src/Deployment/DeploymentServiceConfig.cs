namespace LORVIVIO.Services.Configuration.Deployment
{
    using System;
    using System.IO;
    using LORVIVIO.Base.IO;
    using LORVIVIO.Base.OS;
    using LORVIVIO.Configuration;

    /// <summary>
    /// Configuration class for the WCF Deployment Service.
    /// </summary>
    public class DeploymentServiceConfig : ServicesConfig<IDatabaseServer>
    {
        #region Constants
        /// <summary>
        /// Configuration filename; within tools config 'services' directory.
        /// </summary>
        private const String ConfigFilename = "Deployment.xml";

        /// <summary>
        /// Service endpoint override command argument.
        /// </summary>
        public static readonly LongOption DefaultServerOption =
            new LongOption("deployment-server", LongOption.ArgType.Optional,
                "Optional override for the deployment service to connect to.");
        #endregion // Constants

        #region Constructors

        /// <summary>
        /// Constructor; from <see cref="CommandOptions"/> object.
        /// </summary>
        /// <param name="options"></param>
        public DeploymentServiceConfig(CommandOptions options)
            : base(Path.Combine(
                options.Config.ToolsConfigDirectory,
                "services", ConfigFilename),
                GetDefaultServerFromCommandOptions(options, DefaultServerOption))
        {
        }

        /// <summary>
        /// Constructor; from <see cref="IToolsConfig"/> object.
        /// </summary>
        /// <param name="config"></param>
        public DeploymentServiceConfig(IToolsConfig config)
            : base(Path.Combine(
                config.ToolsConfigDirectory,
                "services", ConfigFilename))
        {
        }

        /// <summary>
        /// Constructor; from <see cref="IConfig"/> object (cope with a branch in this case).
        /// </summary>
        /// <param name="config"></param>
        public DeploymentServiceConfig(IConfig config)
            : base(Path.Combine(
                config.ToolsConfigDirectory,
                "services", ConfigFilename))
        {
        }
        #endregion // Constructors

        #region Overrides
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
            // Builds the cached server, not the plain DatabaseServer, so every deployment server
            // exposes CacheRefreshTime through ICachedDeploymentDatabaseServer. Callers may cast
            // the IDatabaseServer result to that interface; changing this type would break such
            // casts. Only the CommandOptions constructor applies the deployment-server override,
            // and the IToolsConfig and IConfig constructors read the file alone.
            return (new CachedDeploymentDatabaseServer(serverElement, servicesElement, this));
        }
        #endregion // Overrides
    } // DeploymentServiceConfig
} // LORVIVIO.Services.Configuration.Deployment
