using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Automation;
using LORVIVIO.Configuration.Portal;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Bugstar;

namespace LORVIVIO.ToolsPortal.Classes
{
    /// <summary>
    /// Class to load and store project configuration information.
    /// </summary>
    public class WebUtils
    {
        /// <summary>
        /// Created once per application domain when the type is first used, and shared by all
        /// requests.
        /// </summary>
        private static IConfig _Config = ConfigFactory.CreateConfig();

        /// <summary>
        /// LORVIVIO Configuration Data object for lookups.
        /// </summary>
        public static IConfig Config { get { return _Config; } }

        /// <summary>
        /// List of projects attempted to load via the  PseudaProjectConfig class.
        /// </summary>
        public static List<IPortalConfig> Projects { get; private set; }

        public static IAutomationServicesConfig ProjectAutomationServicesConfig { get; private set; }

        /// <summary>
        /// Gets the portal configurations of all projects, loading them on first use.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<IPortalConfig> GetPortalProjects()
        {
            // Lazily loaded once and then cached for the application's lifetime. Edits to the
            // projects XML are not seen until the application restarts.
            if (null == Projects)
            {
                List<IPortalConfig> projects = new List<IPortalConfig>();
                // ProjectsXML is a path relative to the application's physical root.
                foreach (PseudoProjectConfig projectConfig in PseudoProjectConfig.Load(System.IO.Path.Combine(HostingEnvironment.ApplicationPhysicalPath, ConfigurationManager.AppSettings["ProjectsXML"])))
                {
                    // Every portal config is created against the same Config.Project. Only the
                    // path differs per project.
                    IPortalConfig portalConfig = ConfigFactory.CreatePortalConfig(LogFactory.ApplicationLog, Config.Project, projectConfig.Path);
                    projects.Add(portalConfig);
                }
                Projects = projects;
            }
            return Projects;
        }

        /// <summary>
        /// Get an object that contains the Portal's configuration information.
        /// </summary>
        /// <param name="projectRouteName">A string containing the URI Route Name for a project and portal (e.g. grandtheftauto5)</param>
        public static IPortalConfig GetProjectPortalConfig(string projectRouteName)
        {

            // The route name match is case-insensitive. The result is null when no project has
            // that route name.
            return (GetPortalProjects().Where(pc => pc.RouteName.Equals(projectRouteName, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
        }

        public static IAutomationServicesConfig GetProjectAutomationServices(IPortalConfig projectPortalConfig)
        {
            // Cached on first call and reused for every portal, since it is built only from
            // Config.Project.
            if (null == ProjectAutomationServicesConfig)
            {
                ProjectAutomationServicesConfig = ConfigFactory.CreateAutomationServicesConfig(LogFactory.ApplicationLog, Config.Project,
                    AutomationConfig.GetAutomationConfig(Config.Project).FullServicesConfigPath());
            }
            return ProjectAutomationServicesConfig;
        }

        /// <summary>
        /// Given a IPortalConfig object, build a corresponding IAutomationServicesConfig object reference.
        /// </summary>
        /// <param name="portalConfig">The project's portal's configuration containing a property 'ConfigurationFullFilepath'.</param>
        /// <returns></returns>
        public static IAutomationServiceViewConfig GetProjectAutomationServiceView(IPortalConfig projectPortalConfig, string webAlias)
        {
            // Throws if GetServiceView cannot resolve the alias in a way that raises. Otherwise it
            // returns whatever view the shared automation config maps to webAlias.
            return GetProjectAutomationServices(projectPortalConfig).GetServiceView(webAlias);
        }

        public static BugstarConnection GetBugstarConnection(LORVIVIO.Configuration.Bugstar.IBugstarConfig BugstarConfig)
        {
            // A new connection is created per call from the configured REST and attachment service
            // addresses. Nothing is cached here.
            return new BugstarConnection(BugstarConfig.RESTService, BugstarConfig.AttachmentService);
        }
    }
}
