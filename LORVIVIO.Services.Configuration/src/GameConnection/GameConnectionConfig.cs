namespace LORVIVIO.Services.Configuration.GameConnection
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    using LORVIVIO.Configuration;

    /// <summary>
    /// Configuration class for the WCF game connection service.
    /// </summary>
    public class GameConnectionConfig : ServicesConfig<IServer>
    {
        #region Constants
        /// <summary>
        /// Configuration filename; within tools config 'services' directory.
        /// </summary>
        private const String ConfigFilename = "GameConnection.xml";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor; from <see cref="IConfig"/> object.
        /// </summary>
        /// <param name="config"></param>
        public GameConnectionConfig(IConfig config)
            : base(Path.Combine(config.ToolsConfigDirectory, "services", ConfigFilename))
        {
        }
        #endregion // Constructor(s)

        #region Abstract Method Implementations
        /// <summary>
        /// Factory method for creating a new server instance (from the appropriate configuration
        /// element).
        /// </summary>
        protected override IServer CreateServerInstance(XElement serverElement, XElement servicesElement)
        {
            return new Server(serverElement, servicesElement, this);
        }
        #endregion // Abstract Method Implementations
    } // GameConnectionConfig
} // LORVIVIO.Services.Configuration.GameConnection namespace
