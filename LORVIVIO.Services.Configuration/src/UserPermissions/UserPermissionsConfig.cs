namespace LORVIVIO.Services.Configuration.UserPermissions
{
    using System;
    using System.IO;

    using LORVIVIO.Base.IO;
    using LORVIVIO.Base.OS;
    using LORVIVIO.Configuration;

    /// <summary>
    /// Configuration class for the WCF user permissions service.
    /// </summary>
    public class UserPermissionsConfig : ServicesConfig<IDatabaseServer>
    {
        #region Constants
        /// <summary>
        /// Configuration filename; within tools config 'services' directory.
        /// </summary>
        private const String ConfigFilename = "userpermissions.xml";

        /// <summary>
        /// Service endpoint override command argument.
        /// </summary>
        public static readonly LongOption DefaultServerOption =
            new LongOption("userpermissions-server", LongOption.ArgType.Optional,
                "Optional override for the user permissions service to connect to.");
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor; from <see cref="CommandOptions"/> object.
        /// </summary>
        /// <param name="options"></param>
        public UserPermissionsConfig(CommandOptions options)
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
        public UserPermissionsConfig(IToolsConfig config)
            : base(Path.Combine(
                config.ToolsConfigDirectory,
                "services", ConfigFilename))
        {
        }

        /// <summary>
        /// Constructor; from tools to config directory and special options.
        /// </summary>
        /// <param name="toolsConfigDirectory"></param>
        /// <param name="options"></param>
        public UserPermissionsConfig(String toolsConfigDirectory, ICommandLineArgumentProvider options)
            : base(Path.Combine(
                toolsConfigDirectory, 
                "services", ConfigFilename), 
                GetDefaultServerFromCommandOptions(options, DefaultServerOption))
        {
        }

        /// <summary>
        /// Constructor; from file config file.
        /// </summary>
        /// <param name="filePath"></param>
        public UserPermissionsConfig(String filePath)
            : base(filePath)
        {
        }
        #endregion // Constructor(s)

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
            // Builds a plain database server, the same kind the job database uses. User
            // permissions take no cache refresh rate, so a CacheRefreshRateMins element in
            // userpermissions.xml is not read here.
            return (new DatabaseServer(serverElement, servicesElement, this));
        }
        #endregion // Overrides
    }
} // LORVIVIO.Services.Configuration.UserPermissions
