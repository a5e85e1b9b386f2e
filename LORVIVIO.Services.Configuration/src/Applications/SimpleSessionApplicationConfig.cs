namespace LORVIVIO.Services.Configuration.Applications
{
    using System;
    using System.IO;
    using LORVIVIO.Base.OS;

    /// <summary>
    /// Configuration class for the Simple Session Application.
    /// </summary>
    public class SimpleSessionApplicationConfig : ServicesConfig<IServer>
    {
        #region Constants
        /// <summary>
        /// Configuration filename; within tools config 'services' directory.
        /// </summary>
        private const String ConfigFilename = "SimpleSessionApplication.xml";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor;
        /// </summary>
        /// <param name="toolsConfigDir"></param>
        public SimpleSessionApplicationConfig(String toolsConfigDir)
            : base(Path.Combine(toolsConfigDir,
                "services", ConfigFilename))
        {
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Builds a server from DefaultServer rather than from an XML element. There is no
        /// command-line override here, so the result always reflects SimpleSessionApplication.xml
        /// as loaded by the base class.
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

    } // SimpleSessionApplicationConfig

} // LORVIVIO.Services.Configuration.Applications namespace
