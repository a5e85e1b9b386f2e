using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base;
using LORVIVIO.Configuration.Automation;
using LORVIVIO.Configuration.Metadata.Automation;

namespace LORVIVIO.Configuration.Automation
{

    /// <summary>
    /// Automation Service collection.
    /// </summary>
    internal class AutomationServicesConfig : IAutomationServicesConfig
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor used by the static load functions.
        /// </summary>
        public AutomationServicesConfig(IEnumerable<IAutomationServiceConfig> services, String dashboardUrl)
        {
            Services = services;
            DashboardUrl = dashboardUrl;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Enumerable collection of all proviisoned automation services.
        /// </summary>
        public IEnumerable<IAutomationServiceConfig> Services { get; private set; }

        /// <summary>
        /// Location of the globally exposed dashboard.
        /// </summary>
        public String DashboardUrl { get; private set; }
        #endregion // Properties

        #region Static Controller Method

        /// <summary>
        /// Static Controller method to load all automation service configurations.
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public static IAutomationServicesConfig Load(ITypedServiceProvider serviceProvider, IProject project)
        {
            IAutomationConfig automation = serviceProvider.GetService<IAutomationConfig>();
            String servicesConfigPath = automation.FullServicesConfigPath();
            return Load(project, servicesConfigPath);
        }

        /// <summary>
        /// Static Controller method to load all automation service configurations from a specified XML file.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static IAutomationServicesConfig Load(IProject project, String filename)
        {
            AutomationServiceConfigs meta = AutomationServiceConfigs.Load(filename);
            // Select is deferred, so no service entry is loaded here. Each enumeration of Services
            // calls AutomationServiceConfig.Load again and builds new objects, and a bad entry
            // only throws when the sequence is first read.
            IEnumerable<IAutomationServiceConfig> services = meta.Services.Select(x => AutomationServiceConfig.Load(project, x, meta.DashboardUrl));
            return new AutomationServicesConfig(services, meta.DashboardUrl);
        }

        /// <summary>
        /// Static controller method to load all automation configuration.
        /// </summary>
        /// <returns></returns>
        public static IDictionary<String, IAutomationServicesConfig> LoadAll(IProject project)
        {
            IDictionary<String, IAutomationServicesConfig> configs = new Dictionary<String, IAutomationServicesConfig>();
            IEnumerable<IAutomationConfig> automationConfigs = AutomationConfig.GetAutomationConfigs(project);
            foreach (IAutomationConfig automationConfig in automationConfigs)
            {
                String filename = automationConfig.FullServicesConfigPath();
                // Dictionary.Add throws ArgumentException if two automation setups share a Name,
                // and ArgumentNullException for a null Name.
                configs.Add(automationConfig.Name, Load(project, filename));
            }

            return configs;
        }
        #endregion // Static Controller Methods

        #region IAutomationServicesConfig Methods
        /// <summary>
        /// Gets all services.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IAutomationServiceConfig> GetAllServices()
        {
            // Hands out the same deferred sequence, so each pass by a caller reloads every
            // service.
            return Services;
        }

        /// <summary>
        /// Gets all services of the specified service type.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public IEnumerable<IAutomationServiceConfig> GetAllServices(String serviceType)
        {
            // Ordinal, case-insensitive match. The static String.Equals takes nulls, so a null
            // serviceType matches only services with a null ServiceType.
            IEnumerable<IAutomationServiceConfig> services = Services.Where(
                p => String.Equals(p.ServiceType, serviceType, StringComparison.OrdinalIgnoreCase));
            return (services);
        }

        /// <summary>
        /// Gets all services that belong to the specified studio.
        /// </summary>
        /// <param name="studio"></param>
        /// <returns></returns>
        public IEnumerable<IAutomationServiceConfig> GetAllServices(IStudio studio)
        {
            // Matching relies on the studio's Equals override. A service with a null Studio throws
            // when the filter is enumerated.
            IEnumerable<IAutomationServiceConfig> services = Services.Where(
                p => p.Studio.Equals(studio));
            return (services);
        }

        /// <summary>
        /// Gets the service with a specified host.
        /// </summary>
        /// <param name="serverHost"></param>
        /// <returns></returns>
        public IAutomationServiceConfig GetService(String serverHost)
        {
            // Case-insensitive; the first match wins if hosts repeat, and null comes back when
            // none match. A service with a null ServerHost throws before a later match is reached.
            IAutomationServiceConfig service = Services.FirstOrDefault(
                p => p.ServerHost.Equals(serverHost, StringComparison.OrdinalIgnoreCase));
            return (service);
        }

        /// <summary>
        /// Gets the service view with the specified web alias.
        /// </summary>
        /// <param name="webAlias"></param>
        /// <returns></returns>
        public IAutomationServiceViewConfig GetServiceView(String webAlias)
        {
            // Searches services in order, then each service's views in order, and returns the
            // first view whose alias matches, or null.
            IAutomationServiceViewConfig serviceAndView =
                (from service in Services
                 from view in service.Views
                 where (view.WebAlias.Equals(webAlias, StringComparison.OrdinalIgnoreCase))
                 select view).FirstOrDefault();
            return (serviceAndView);
        }
        #endregion // IAutomationServicesConfig Methods
    } // AutomationServicesConfig
}
