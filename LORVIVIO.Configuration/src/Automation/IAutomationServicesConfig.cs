namespace LORVIVIO.Configuration.Automation
{
    using System.Collections.Generic;
    
    /// <summary>
    /// 
    /// </summary>
    public interface IAutomationServicesConfig
    {
        /// <summary>
        /// Gets the list of all the valid services listed in this config object.
        /// </summary>
        IEnumerable<IAutomationServiceConfig> Services { get; }

        /// <summary>
        /// Gets the base url for the portal dashboard.
        /// </summary>
        string DashboardUrl { get; }

        /// <summary>
        /// Gets all the services from this object.
        /// </summary>
        IEnumerable<IAutomationServiceConfig> GetAllServices();

        /// <summary>
        /// Gets all the services from this config object that have a matching service type.
        /// </summary>
        IEnumerable<IAutomationServiceConfig> GetAllServices(string serviceType);

        /// <summary>
        /// Gets all the services that are defined for the specific studio.
        /// </summary>
        IEnumerable<IAutomationServiceConfig> GetAllServices(IStudio studio);

        /// <summary>
        /// Gets the configuration for this service by means of a server host name.
        /// </summary>
        /// <param name="serverHost"></param>
        /// <returns></returns>
        IAutomationServiceConfig GetService(string serverHost);

        /// <summary>
        /// Gets the configuration for this service by means of a web alias unique item.
        /// </summary>
        /// <param name="webAlias"></param>
        /// <returns></returns>
        IAutomationServiceViewConfig GetServiceView(string webAlias);
    } // IAutomationServicesConfig
} // LORVIVIO.Configuration
