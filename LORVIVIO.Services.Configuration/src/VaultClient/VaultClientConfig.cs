namespace LORVIVIO.Services.Configuration.VaultClient
{
    using System.IO;
    using System.Xml.Linq;

    using LORVIVIO.Base;
    using LORVIVIO.Configuration;

    /// <summary>
    /// Services configuration for the vault client service model interface.
    /// </summary>
    public class VaultClientConfig : ServicesConfig<IServer>
    {
        #region Constants
        /// <summary>
        /// The name of the tools service configuration file.
        /// </summary>
        private const string ConfigFilename = "VaultClient.xml";
        #endregion // Constants

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="toolsConfigDir">The tools configuration directory.</param>
        public VaultClientConfig(string toolsConfigDir)
            : base(Path.Combine(toolsConfigDir, "services", ConfigFilename))
        {
        }
        #endregion // Constructors
        
        #region Abstract Method Implementations
        /// <summary>
        /// Factory method that takes the given xml for a server element and its services element and 
        /// returns a new server instance.
        /// </summary>
        /// <param name="serverElement">should match the following xml format - <![CDATA[<server name="development" host="10.11.12.13" port="8000" />]]></param>
        /// <param name="servicesElement">should match the following xml format <![CDATA[<services baseaddress="http://{host}:10102/VaultClient/icontent">
        /// <service name="Exists" address="Exists" secured="true" />
        /// <service name="GetAttribute" address="Exists" secured="true" />
        /// <service name="GetLocalFilename" address="Exists" secured="true" />
        /// <service name="GetLocalEntry" address="Exists" secured="true" />
        /// <service name="GetLocalEntries" address="Exists" secured="true" />
        /// <service name="CreateValidationToken" address="Exists" secured="true" />
        /// <service name="ValidateSecureToken" address="Exists" secured="true" />
        /// <service name="Export" address="Exists" secured="true" />
        /// </services>]]></param>
        /// <returns>A new server object that is populated from the provided elements.</returns>
        protected override IServer CreateServerInstance(XElement serverElement, XElement servicesElement)
        {
            // The server keeps a reference to this config object along with the two XML elements
            // it is built from.
            return new Server(serverElement, servicesElement, this);
        }
        #endregion // Abstract Method Implementations
    }
}
