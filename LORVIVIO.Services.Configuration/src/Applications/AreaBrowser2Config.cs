namespace LORVIVIO.Services.Configuration.Applications
{
    using System;
    using System.IO;
    using LORVIVIO.Base.OS;

    /// <summary>
    /// Configuration class for the Area Browser (WCF SOA).
    /// </summary>
    public class AreaBrowser2Config : ServicesConfig<IServer>
    {
        #region Constants
        /// <summary>
        /// Configuration filename; within tools config 'services' directory.
        /// </summary>
        private const String ConfigFilename = "AreaBrowser2.xml";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor;
        /// </summary>
        /// <param name="toolsConfigDir"></param>
        public AreaBrowser2Config(String toolsConfigDir)
            : base(Path.Combine(toolsConfigDir,
                "services", ConfigFilename))
        {
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Builds a server from DefaultServer rather than from an XML element. There is no
        /// command-line override for the area browser, so the default always comes from
        /// AreaBrowser2.xml.
        /// </summary>
        public IServer CreateServerInstance()
        {
            return new Server(this.DefaultServer);
        }
        #endregion // Methods

        #region Overrides
        /// <summary>
        /// Factory method for creating a new service instance (from the appropriate
        /// configuration element).
        /// </summary>
        /// <param name="serverElement"></param>
        /// <param name="servicesElement"></param>
        /// <returns></returns>
        protected override IServer
        CreateServerInstance(System.Xml.Linq.XElement serverElement, System.Xml.Linq.XElement servicesElement)
        {
            // Called by the base class for each server element; the result holds this config so it
            // can reach the shared services settings.
            return (new Server(serverElement, servicesElement, this));
        }
        #endregion // Overrides
    } // AreaBrowser2Config
} // LORVIVIO.Services.Configuration.Applications namespace
