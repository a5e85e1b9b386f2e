namespace LORVIVIO.Services.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.ServiceModel.Description;
    using System.Web.Configuration;
    using System.Web.Hosting;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Defines the sub-element with element for WCF reading applications.
    /// </summary>
    public sealed class XElementWcfConfigProvider : IWcfConfigProvider
    {
        #region Fields
        /// <summary>
        /// The dictionary of "binding type" and list of bindings for that particular
        /// type of binding.
        /// </summary>
        private readonly IDictionary<String, IList<Binding>> _bindings;

        /// <summary>
        /// Dictionary with behaviours for endpoints.
        /// </summary>
        private readonly IDictionary<String, IList<IEndpointBehavior>> _endpointBehaviours;

        /// <summary>
        /// Dictionary with behaviours for services.
        /// </summary>
        private readonly IDictionary<String, IList<IServiceBehavior>> _serviceBehaviours;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Builds every binding and behaviour once, up front, so later lookups only read the
        /// dictionaries and never touch configuration again.
        /// </summary>
        public XElementWcfConfigProvider(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Both parsers call ToString on the child element, so a config element without
            // "bindings" or "behaviors" makes construction throw NullReferenceException.
            _bindings = ParseBindings(element.Element("bindings"));
            ParseBehaviours(element.Element("behaviors"), out _endpointBehaviours, out _serviceBehaviours);
        }
        #endregion // Constructors

        #region IWcfConfigProvider Implementation
        /// <summary>
        /// Retrieves the binding with the specified type and configuration 
        /// name.
        /// </summary>
        /// <param name="type">
        /// Binding type short name i.e. for basicHttpBinding that return 'basicHttp'
        /// </param>
        /// <param name="configuration">Binding configuration name.</param>
        /// <returns>The binding defined in the configuration file.</returns>
        public Binding GetBinding(String type, String configuration)
        {
            // Throws KeyNotFoundException when no binding of that type was configured, and
            // InvalidOperationException from First when the type exists but no binding has that
            // name.
            return (_bindings[type].First(item => item.Name == configuration));
        }

        /// <summary>
        /// Gets endpoint behaviours from configuration.
        /// </summary>
        /// <param name="configuration">Behaviour configuration.</param>
        /// <returns>Collecytion of endpoint behaviours.</returns>
        public IEnumerable<IEndpointBehavior> GetEndpointBehaviours(String configuration)
        {
            IList<IEndpointBehavior> behaviours;
            // A null configuration makes TryGetValue throw ArgumentNullException before the
            // empty-name fallback is reached.
            if (!_endpointBehaviours.TryGetValue(configuration, out behaviours))
            {
                // An empty name means no behaviour configuration was asked for, so it yields no
                // behaviours instead of failing.
                if (String.IsNullOrEmpty(configuration))
                    return Enumerable.Empty<IEndpointBehavior>();
                else
                    throw new KeyNotFoundException("configuration");
            }
            return (behaviours);
        }

        /// <summary>
        /// Gets service behaviours from configuration.
        /// </summary>
        /// <param name="configuration">Behaviour configuration.</param>
        /// <returns>Collection of service behaviours.</returns>
        /// <remarks>
        /// This will throw KeyNotFoundException (ArgumentException) if the 
        /// configuration cannot be found.
        /// </remarks>
        public IEnumerable<IServiceBehavior> GetServiceBehaviours(String configuration)
        {
            IList<IServiceBehavior> behaviours;
            // Same rules as the endpoint lookup: null throws from the dictionary, empty gives no
            // behaviours, any other unknown name throws.
            if (!_serviceBehaviours.TryGetValue(configuration, out behaviours))
            {
                if (String.IsNullOrEmpty(configuration))
                    return Enumerable.Empty<IServiceBehavior>();
                else
                    throw new KeyNotFoundException("configuration");
            }
            return (behaviours);
        }
        #endregion // IWcfConfigProvider Implementation

        #region Private Methods
        /// <summary>
        /// Parses the 'bindings' element ready for processing.
        /// </summary>
        /// <param name="elem">
        /// Reference to bindings XElement retrieved from configuration section.
        /// </param>
        /// <returns>
        /// Dictionary of bindings where the key is the binding name (e.g. netTcpBinding) 
        /// and the value is a collection of the configured bindings.
        /// </returns>
        private IDictionary<String, IList<Binding>> ParseBindings(XElement elem)
        {
            // The section has to belong to a Configuration object so that SetRawXml can parse the
            // supplied XML through the normal WCF section handlers.
            Configuration configuration = OpenApplicationConfiguration();
            BindingsSection section = 
                BindingsSection.GetSection(configuration);
            // When the application file has no bindings section, one is added to the in-memory
            // configuration so the raw XML has a section to load into.
            if (null == section)
            {
                section = new BindingsSection();
                configuration.Sections.Add("bindings", section);
            }
            // Replaces whatever the application file held with the given XML, so only bindings
            // from this element are built.
            section.SectionInformation.SetRawXml(elem.ToString());
            if (!section.BindingCollections.Any(bce => bce.ConfiguredBindings.Count > 0))
            {
                DeserializeRawXml(section, elem);
            }

            IDictionary<String, IList<Binding>> bindings =
                new Dictionary<String, IList<Binding>>();
            foreach (BindingCollectionElement bce in section.BindingCollections)
            {
                IList<Binding> bindingInstances = new List<Binding>();
                foreach (IBindingConfigurationElement bindingConfiguration in bce.ConfiguredBindings)
                {
                    // Each configured entry becomes a new instance of its collection's binding
                    // type, with the element's settings applied to it.
                    Binding instance = (Binding)Activator.CreateInstance(bce.BindingType);
                    bindingConfiguration.ApplyConfiguration(instance);
                    // The configuration name is copied onto the binding because GetBinding matches
                    // on Binding.Name.
                    instance.Name = bindingConfiguration.Name;
                    bindingInstances.Add(instance);
                }

                // Binding types with no configured entries get no key, so GetBinding on them
                // throws rather than returning an empty list.
                if (bindingInstances.Any())
                {
                    bindings.Add(bce.BindingName, bindingInstances);
                }
            }

            return (bindings);
        }

        /// <summary>
        /// Parses the 'behaviours' element ready for processing.
        /// </summary>
        /// <param name="elem">
        /// Reference to behaviours XElement retrieved from configuration section.
        /// </param>
        /// <param name="endpointBehaviours">The resulting dictionary of endoint behaviours.</param>
        /// <param name="serviceBehaviours">The resulting dictionary of service behaviours.</param>
        private void ParseBehaviours(XElement elem, 
            out IDictionary<String, IList<IEndpointBehavior>> endpointBehaviours,
            out IDictionary<String, IList<IServiceBehavior>> serviceBehaviours)
        {
            Configuration configuration = OpenApplicationConfiguration();
            // This section comes from ConfigurationManager, not from the configuration opened
            // above; only when it is null is a new section added to that opened configuration.
            BehaviorsSection section = (BehaviorsSection)
                ConfigurationManager.GetSection("behaviors");
            if (null == section)
            {
                section = new BehaviorsSection();
                configuration.Sections.Add("behaviors", section);
            }
            // Replaces the behaviour section with the supplied XML before the endpoint and service
            // behaviours are read from it.
            section.SectionInformation.SetRawXml(elem.ToString());
            if (section.EndpointBehaviors.Count == 0 && section.ServiceBehaviors.Count == 0)
            {
                DeserializeRawXml(section, elem);
            }

            endpointBehaviours = new Dictionary<String, IList<IEndpointBehavior>>();
            foreach (EndpointBehaviorElement ebe in section.EndpointBehaviors)
            {
                IList<IEndpointBehavior> behaviours = new List<IEndpointBehavior>();
                foreach (BehaviorExtensionElement bee in ebe)
                {
                    // Each extension element is cast to IEndpointBehavior; an extension that
                    // builds some other kind of behaviour throws InvalidCastException here.
                    IEndpointBehavior behaviour = (IEndpointBehavior)ServiceModel.BehaviourExtensions.CreateBehavior(bee);
                    behaviours.Add(behaviour);
                }
                // Dictionary.Add throws if two endpoint behaviour configurations share a name.
                endpointBehaviours.Add(ebe.Name, behaviours);
            }

            serviceBehaviours = new Dictionary<String, IList<IServiceBehavior>>();
            foreach (ServiceBehaviorElement sbe in section.ServiceBehaviors)
            {
                IList<IServiceBehavior> behaviours = new List<IServiceBehavior>();
                foreach (BehaviorExtensionElement bee in sbe)
                {
                    IServiceBehavior behaviour = (IServiceBehavior)ServiceModel.BehaviourExtensions.CreateBehavior(bee);
                    behaviours.Add(behaviour);
                }
                // Dictionary.Add throws if two service behaviour configurations share a name.
                serviceBehaviours.Add(sbe.Name, behaviours);
            }
        }

        /// <summary>
        /// Reads the XML into the section. Runtimes whose SetRawXml only stores the XML (Mono)
        /// leave the section empty until it is read this way.
        /// </summary>
        private static void DeserializeRawXml(ConfigurationSection section, XElement elem)
        {
            MethodInfo deserializeMethod = typeof(ConfigurationSection).GetMethod(
                "DeserializeSection", BindingFlags.NonPublic | BindingFlags.Instance);
            using (XmlReader reader = elem.CreateReader())
            {
                reader.MoveToContent();
                deserializeMethod.Invoke(section, new object[] { reader });
            }
        }

        /// <summary>
        /// Opens the configuration file for the currently executing application; for web applications it returns the web.config for the root application!
        /// </summary>
        /// <returns>The configuration file for the currently executing application.</returns>
        private Configuration OpenApplicationConfiguration()
        {
            // A non-empty physical path means the code is hosted by ASP.NET, so the site's root
            // web.config is opened instead of the exe configuration.
            if (!String.IsNullOrEmpty(HostingEnvironment.ApplicationPhysicalPath))
            {
                // WCF was configured using the web.config file... update that instead of our DLL's configuration file.
                return WebConfigurationManager.OpenWebConfiguration("~");
            }
            else
            {
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
        }
        #endregion // Private Methods
    } // XElementWcfConfigProvider
} // LORVIVIO.Services.Configuration
