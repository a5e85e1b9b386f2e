using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;

namespace LORVIVIO.Services.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class ServicesConfig<T> : 
        IServicesConfig<T>,
        IWcfConfigProvider
        where T : IServer
    {
        /// <summary>
        /// May be null when no environment was supplied. It is set before any server is built.
        /// </summary>
        protected Base.IEnvironment Environment { get; private set; }

        #region Member Data

        private IDictionary<String, T> _servers;

        private IWcfConfigProvider _wcfConfigProvider;

        #endregion // Member Data

        #region Constructor(s)

        /// <summary>
        /// Constructor; specifying services configuration filepath and optional default server override.
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="defaultServerOverride"></param>
        protected ServicesConfig(String filepath, String defaultServerOverride = null, LORVIVIO.Base.IEnvironment environment = null)
        {
            // The file is opened read-only and closed once parsing finishes. Everything is read
            // into memory during construction.
            using (Stream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            {
                InitialiseServicesConfig(stream, defaultServerOverride, environment);
            }
        }

        /// <summary>
        /// Constructor; specifying the configuration stream and optional default server override.
        /// </summary>
        /// <param name="configStream"></param>
        /// <param name="defaultServerOverride"></param>
        protected ServicesConfig(Stream configStream, String defaultServerOverride = null, LORVIVIO.Base.IEnvironment environment = null)
        {
            InitialiseServicesConfig(configStream, defaultServerOverride, environment);
        }

        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// Allow derived classes to still access services configuration.
        /// </summary>
        public T DefaultServer { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<T> Servers
        {
            // Includes the MANUAL_OVERRIDE entry once SetOverrideServer has been called. Order is
            // not guaranteed.
            get { return this._servers.Values; }
        }

        #endregion // Properties

        #region Public controller methods
        /// <summary>
        /// Checks to see if the given server is inside the servers dictionary
        /// </summary>
        /// <param name="name">the name of the server to look for</param>
        public bool ContainsServer(String name)
        {
            return this._servers.ContainsKey(name);
        }

        /// <summary>
        /// return a new server instance based upon the default server instance
        /// this is how we create dynamic servers
        /// </summary>
        /// <returns></returns>
        public virtual IServer CreateNewDefaultServerInstance()
        {
            // Copying regenerates each service's instance id and rewrites it in endpoint paths.
            // The result is a separate instance alongside the default server.
            return new Server(DefaultServer);
        }

        /// <summary>
        /// Return a server instance by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public T GetServerByName(String name)
        {
            T server;
            // Returns default(T), i.e. null for reference types, when the name isn't configured. A
            // null name throws ArgumentNullException.
            this._servers.TryGetValue(name, out server);
            return (server);
        }
        #endregion // Public controller methods

        #region IWcfConfigProvider Interface

        /// <summary>
        /// These three forward to the provider built from the root element. It isn't set yet while
        /// PreConfigFileParse runs, so calling them there fails.
        /// </summary>
        public Binding GetBinding(string type, string configuration)
        {
            return this._wcfConfigProvider.GetBinding(type, configuration);
        }

        public IEnumerable<IEndpointBehavior> GetEndpointBehaviours(string configuration)
        {
            return this._wcfConfigProvider.GetEndpointBehaviours(configuration);
        }

        public IEnumerable<IServiceBehavior> GetServiceBehaviours(string configuration)
        {
            return this._wcfConfigProvider.GetServiceBehaviours(configuration);
        }

        #endregion IWcfConfigProvider Interface

        #region Public controller methods

        /// <summary>
        /// Allow us to set our default server to a specific value, used for overriding
        /// our settings.
        /// </summary>
        /// <param name="server"></param>
        public void SetOverrideServer(T server)
        {
            if (null == server)
                throw (new ArgumentNullException("server"));

            // Dictionary.Add throws ArgumentException on a second call, or if a configured server
            // is already named MANUAL_OVERRIDE. In that case DefaultServer is left unchanged.
            this._servers.Add("MANUAL_OVERRIDE", server);
            this.DefaultServer = server;
        }
        #endregion // Public controller methods
        
        #region Static methods

        /// <summary>
        /// Return the value of the given command line option if it is present.
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        protected static String GetDefaultServerFromCommandOptions(ICommandLineArgumentProvider options, LongOption option)
        {
            // Returns null when the option is absent, which InitialiseServicesConfig treats as no
            // override.
            if (options.ContainsOption(option.Longopt))
                return ((String)options[option.Longopt]);

            return (null);
        }
        #endregion // Static methods

        #region Protected creation methods
        /// <summary>
        /// please implement this function.
        /// </summary>
        /// <param name="serverElement">the server xelement in the services configuration file.</param>
        /// <param name="servicesElement">the list of service xelements in the services configuration file.</param>
        /// <returns></returns>
        protected abstract T CreateServerInstance(XElement serverElement, XElement servicesElement);
        
        /// <summary>
        /// perform a list of initialisation steps that we would like to complete before parsing the file fully
        /// </summary>
        /// <param name="rootElement"></param>
        protected virtual void PreConfigFileParse(XElement rootElement)
        {

        } 
        #endregion // Protected creation methods
        #region Private init methods

        /// <summary>
        /// perform our overall function that populates our class with the various server and service elements
        /// </summary>
        /// <param name="configStream">the configuration stream for the services xml file</param>
        /// <param name="defaultServerOverride">an override for the default server being used for this configuration</param>
        private void InitialiseServicesConfig(Stream configStream, String defaultServerOverride, LORVIVIO.Base.IEnvironment environment = null)
        {   
            // Assigned first so that PreConfigFileParse and CreateServerInstance can read it.
            this.Environment = environment;

            XDocument xdoc = XDocument.Load(configStream);
            if (null == xdoc.Root)
                throw (new FormatException(String.Format(
                    "The provided configuration stream doesn't contain a root element.")));

            // Perform our pre parse steps
            PreConfigFileParse(xdoc.Root);

            // Generate our binding/endpoint behaviour list
            this._wcfConfigProvider = new XElementWcfConfigProvider(xdoc.Root);

            // Servers are built only after _wcfConfigProvider exists, because service construction
            // asks the provider for bindings and behaviours.
            this._servers = new Dictionary<String, T>();

            // Load our services element (the list of service definitions)
            XElement servicesElement = xdoc.Root.Element("Services");

            // Load our servers element (the list of server instances)
            XElement serversElement = xdoc.Root.Element("Servers");

            // Make sure that our required services configuration xml elements are present
            if (null == servicesElement || null == serversElement)
                throw (new FormatException(String.Format(
                "The provided configuration stream doesn't contain the Services or Servers element.")));
            
            // Build our server instances
            foreach (XElement serverElement in serversElement.Elements("Server"))
            {
                T config = CreateServerInstance(serverElement, servicesElement);
                // Server names are unique, case-sensitive dictionary keys. A duplicate Name throws
                // ArgumentException.
                this._servers.Add(config.Name, config);
            }

            // Get our defaultserver attribute on our servers element
            XAttribute defaultServerAttribute = serversElement.Attribute("default");
            // The default attribute is required. Without it this throws NullReferenceException,
            // and an unknown name throws KeyNotFoundException, even when an override is given.
            this.DefaultServer = this._servers[defaultServerAttribute.Value];

            // Override our default server if required
            if (!String.IsNullOrEmpty(defaultServerOverride))
            {
                T serverToUse;
                // A null or empty override keeps the configured default. A non-empty one must name
                // a configured server.
                if (!this._servers.TryGetValue(defaultServerOverride, out serverToUse))
                {
                    KeyNotFoundException ex = new KeyNotFoundException("Specified default server override doesn't exist in the configuration.");
                    ex.Data.Add("Default Server Override", defaultServerOverride);
                    throw (ex);
                }

                this.DefaultServer = serverToUse;
            }
        }

        #endregion // Private init methods
    }

} // LORVIVIO.Services.Configuration namespace
