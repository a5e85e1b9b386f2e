using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Configuration;
using LORVIVIO.Services.Configuration.Exceptions;
#if NET40 || NET45
using System.ServiceModel.Configuration;
#endif // NET40 || NET45

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// 
    /// </summary>
    public class Server :
        IServer
    {
        #region Member Data

        private readonly IList<IService> _services;

        private readonly LORVIVIO.Base.IEnvironment _environment;

        private readonly string _host;

        private readonly string _name;
        #endregion // Member Data

        #region Constructor(s)

        /// <summary>
        /// Constructor; from an XElement host element.
        /// </summary>
        /// <param name="serverElement">Server XML element.</param>
        /// <param name="servicesElement">Services XML element.</param>
        public Server(XElement serverElement, XElement servicesElement, IWcfConfigProvider wcfConfigProvider, LORVIVIO.Base.IEnvironment environment = null)
        {
            this._services = new List<IService>();
            this._name = GetSubElementValue<string>(serverElement, "Name");
            this._host = GetSubElementValue<string>(serverElement, "Host");
            this._environment = environment ?? ConfigFactory.CreateEnvironment();
            this._environment.Add("server_name", this._name);
            this._environment.Add("server_host", this._host);

            var process = System.Diagnostics.Process.GetCurrentProcess();
            this._environment.Add("process_id", process.Id.ToString());
            this._environment.Add("process_name", process.ProcessName);

            XElement servicesEnvironmentElement = serverElement.Element("ServicesEnvironment");
            if (null != servicesEnvironmentElement)
            {
                foreach (XElement e in servicesEnvironmentElement.Elements())
                {
                    this._environment.Add(e.Name.LocalName, e.Value);
                }
            }

            foreach (XElement serviceElement in servicesElement.Elements("Service"))
            {
                try
                {
                    Service service = new Service(serviceElement, this._environment, wcfConfigProvider);
                    this._services.Add(service);
                }
                catch (ServiceTypeNotFoundException)
                {
                    // Swallow
                }
            }
        }

        /// <summary>
        /// constructor; from an existing Server object where it's host is changed to match the services url
        /// </summary>
        /// <param name="server"></param>
        public Server(IServer server, Uri address)
        {
            this._name = address.Host;
            this._host = address.Host;
            this._environment = ConfigFactory.CreateEnvironment();

            foreach (KeyValuePair<string, string> item in server.Environment)
            {
                string key = item.Key.Trim(new[] { '(', ')', '$' });

                if (key != "server_host")
                    this._environment.Add(key, item.Value);
            }

            this._environment.Add("server_host", address.Host);

            this._services = new List<IService>(server.Services.Select(item => new Service(item, address)));
        }

        /// <summary>
        /// Constructor; from an existing Server object changing the hosts for
        /// all endpoints to the specified host.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="hostname"></param>
        public Server(IServer server, String hostname, LORVIVIO.Base.IEnvironment environment = null)
        {
            this._name = hostname;
            this._host = hostname;
            this._environment = ConfigFactory.CreateEnvironment();

            var serverEnvironment = TrimEnvironmentKeys(server.Environment);
            var additionalEnvironment = TrimEnvironmentKeys(environment);
            var mergedEnvironment = environment == null
                                        ? serverEnvironment
                                        : additionalEnvironment.Concat(serverEnvironment)
                                                               .GroupBy(x => x.Key)
                                                               .ToDictionary(x => x.Key, x => x.First().Value);
            mergedEnvironment["server_host"] = hostname;
            mergedEnvironment.ForEach(pair => this._environment.Add(pair.Key, pair.Value));

            this._services = new List<IService>(server.Services.Select(item => new Service(item, hostname)));

            Dictionary<string, string> TrimEnvironmentKeys(LORVIVIO.Base.IEnvironment env) => env?.ToDictionary(kvp => kvp.Key.Trim('(', ')', '$'), kvp => kvp.Value);

            // We try to unsubstitute any substituted parts of the service endpoint address (e.g. $(server_host) and replace with the source substitute key). We then
            // re-resolve it using the environment created for this server (which takes into account the machine overriden hostname).  
            
            var environmentDictionary = server.Environment.ToDictionary();
          
            foreach (var service in this.Services)
            {
                foreach (var endpoint in service.Endpoints)
                {
                    var subEndpoint = environmentDictionary.Aggregate(endpoint.Address.ToString(), (s, kvp) => string.IsNullOrEmpty(kvp.Value) ? s : s.Replace(kvp.Value, kvp.Key));
                    var newAddress = Environment.Subst(subEndpoint);
                    endpoint.Address = new EndpointAddress(newAddress);
                }
            }
        }

        /// <summary>
        /// Constructor; from an existing Server object changing the hosts for
        /// all endpoints to the specified host.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="hostname"></param>
        public Server(IServer server, String hostname, int port )
        {
            this._name = hostname;
            this._host = hostname;
            this._environment = ConfigFactory.CreateEnvironment();

            foreach (KeyValuePair<string, string> item in server.Environment)
            {
                string key = item.Key.Trim(new[] { '(', ')', '$' });

                if( key != "server_host" )
                    this._environment.Add(key, item.Value);
            }

            this._environment.Add("server_host", hostname);

            this._services = new List<IService>(
                server.Services.Select(item => new Service(item, hostname, port)));
        }

        public Server(IServer server)
        {
            this._name = server.Name;
            this._host = server.Host;
            this._environment = ConfigFactory.CreateEnvironment();

            foreach (KeyValuePair<string, string> pair in server.Environment)
            {
                string key = pair.Key.Trim(new char[] {'(', ')', '$'});
                this._environment.Add(key, pair.Value);
            }

            this._services = new List<IService>(
                server.Services.Select(item => new Service(item)));
        }

        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// The environment for this server including the server host and implicit substitutions
        /// </summary>
        public LORVIVIO.Base.IEnvironment Environment
        {
            get
            { return this._environment; }
        }

        /// <summary>
        /// Server host name to communicate with.
        /// </summary>
        public String Host
        {
            get { return this._host; }
        }

        /// <summary>
        /// Server name.
        /// </summary>
        public String Name
        {
            get { return this._name; }
        }

        /// <summary>
        /// Server services. (This is a list of WCF service host classes).
        /// </summary>
        public IEnumerable<IService> Services
        {
            get { return this._services; }
        }

        #endregion // Properties

        #region Controller Methods

        /// <summary>
        /// Return a service contract detail.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IService GetService<T>() 
        {
            return GetService(typeof (T));
        }

        public IService GetService(Type contractType)
        {
            IService service = null;
            var contractTypeToCheck = contractType;
            while (contractTypeToCheck != null)
            {
                service = _services.FirstOrDefault(item => item.ContractType == contractTypeToCheck);
                if (service != null)
                    break;
                contractTypeToCheck = contractTypeToCheck.GetInterfaces().FirstOrDefault();
            }

            return service;
        }

        #endregion // Controller Methods

        #region Private Methods

        protected T GetAttributeValue<T>(XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute == null)
            {
                ConfigurationErrorsException ex =
                        new ConfigurationErrorsException("Server element is missing a required attribute.");
                ex.Data.Add("ServerName", this._name);
                ex.Data.Add("ElementName", element.Name);
                ex.Data.Add("AttributeName", attributeName);
                throw ex;
            }

            return (T)Convert.ChangeType(attribute.Value, typeof(T));
        }

        protected T GetSubElementValue<T>(XElement element, string subElementName)
        {
            XElement subElement = element.Element(subElementName);
            if (subElement == null)
            {
                ConfigurationErrorsException ex =
                        new ConfigurationErrorsException("Server element is missing a required sub-element.");
                ex.Data.Add("ServerName", this._name);
                ex.Data.Add("ElementName", element.Name);
                ex.Data.Add("SubElementName", subElementName);
                throw ex;
            }

            return (T)Convert.ChangeType(subElement.Value, typeof(T));
        }

        #endregion Private Methods
    }

} // LORVIVIO.Services.Configuration namespace
