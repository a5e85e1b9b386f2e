namespace LORVIVIO.Services.Configuration.ParentTXDEditor
{
    using System;
    using System.IO;
    using LORVIVIO.Base.OS;
    using LORVIVIO.Configuration;

    /// <summary>
    /// Configuration class for the Parent TXD Editor.
    /// </summary>
    public class GTXDConfig : ServicesConfig<IServer>
    {
        #region Constants
        /// <summary>
        /// Configuration filename; within tools config 'services' directory.
        /// </summary>
        private const String ConfigFilename = "GtxdService.xml";

        /// <summary>
        /// Service endpoint override command argument.
        /// </summary>
        public static readonly LongOption DefaultServerOption =
            new LongOption("gtxd-server", LongOption.ArgType.Optional,
                "Optional override for the tools service to connect to.");
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor; from <see cref="CommandOptions"/> object.
        /// </summary>
        /// <param name="options"></param>
        public GTXDConfig(CommandOptions options)
            : base(Path.Combine(
                options.Config.ToolsConfigDirectory,
                "services", ConfigFilename),
                GetDefaultServerFromCommandOptions(options, DefaultServerOption))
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
        protected override IServer
        CreateServerInstance(System.Xml.Linq.XElement serverElement, 
            System.Xml.Linq.XElement servicesElement)
        {
            // Hands this config object to the server so the server can read back from the services
            // config that created it. This file has no parameterless CreateServerInstance, so a
            // server is reached only through the base class, with gtxd-server as the override.
            return (new Server(serverElement, servicesElement, this));
        }
        #endregion // Overrides
    } // GTXDConfig
} // LORVIVIO.Services.Configuration.ParentTXDEditor
