using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration.Automation;
using LORVIVIO.Configuration.Export;
using LORVIVIO.Configuration.Export.Implementation;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Configuration.Hub;
using LORVIVIO.Configuration.IgnoredConnectionSources;
using LORVIVIO.Configuration.Installer;
using LORVIVIO.Configuration.Implementation;
using LORVIVIO.Configuration.Portal;
using LORVIVIO.Configuration.Ports;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Configuration factory class; common point for creating all configuration
    /// system instances.
    /// </summary>
    public static class ConfigFactory
    {
        #region Constants
        /// <summary>
        /// Logging context for the factory.
        /// </summary>
        private const String LogContext = "Log Factory";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Static constructor; setup the exception formatters.
        /// </summary>
        static ConfigFactory()
        {
            // Registered once per process from the static constructor, so these formatters exist
            // only after ConfigFactory has been touched; they add the extra file and version lines
            // to logged configuration errors.
            ExceptionFormatter.RegisterExceptionFormatter<ConfigurationException>(ConfigurationExceptionFormatter);
            ExceptionFormatter.RegisterExceptionFormatter<ConfigurationVersionException>(ConfigurationVersionExceptionFormatter);
        }
        #endregion // Constructor(s)

        #region Configuration Loading Methods

        /// <summary>
        /// Create global Configuration object, logging to the application log.
        /// </summary>
        /// <exception cref="LORVIVIO.Configuration.ConfigurationException">Configuration error.</exception>
        public static IConfig CreateConfig()
        {
            return (CreateConfig(LogFactory.ApplicationLog));
        }

        /// <summary>
        /// Create global Configuration object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <exception cref="LORVIVIO.Configuration.ConfigurationException">Configuration error.</exception>
        public static IConfig CreateConfig(ILog log)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Configuration object."))
            {
                // The config is built inside the profile scope, so the time logged on dispose
                // covers the whole load, and any exception still closes the context.
                return (new Config(log));
            }
        }

        /// <summary>
        /// Create global Configuration object with an explicit tools configuration.  This
        /// allows a writable tools configuration to be loaded from a install, which only
        /// has the tools root directory available.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <exception cref="LORVIVIO.Configuration.ConfigurationException">Configuration error.</exception>
        public static IConfig CreateConfig(ILog log, IToolsConfig toolsConfig)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Configuration object."))
            {
                // False marks this config as read-only; CreateWritableConfig passes true for the
                // same constructor.
                return (new Config(log, toolsConfig, false));
            }
        }

        /// <summary>
        /// Creates global Configuration object for modification with an explicit tools configuration.
        /// This allows writable configuration to be loaded in runtime.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="toolsRoot">Root of tools.</param>
        /// <returns>The created writable configuration.</returns>
        /// <exception cref="LORVIVIO.Configuration.ConfigurationException">Configuration error.</exception>
        public static Installer.IWritableConfig CreateWritableConfig(ILog log, String toolsRoot)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating *writable*-configuration object."))
            {
                // Only the tools root is known here, so the tools config is built from it directly
                // instead of searching upward for a .tools file.
                IToolsConfig toolsConfig = new ToolsRootToolsConfig(toolsRoot);
                return (new Config(log, toolsConfig, true));
            }
        }

        /// <summary>
        /// Create level configuration collection object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="branch">The branch to create the collection for.</param>
        /// <returns>Instance of the levels.meta configuration collection.</returns>
        public static ILevelCollection CreateLevelConfig(ILog log, IBranch branch)
        {
            if (null == log)
                throw new ArgumentNullException("log");
            if (null == branch)
                throw new ArgumentNullException("branch");

            // The levels file is read from the tools config directory of the branch's project, so
            // its location doesn't depend on the branch itself.
            String levelsFile = Path.Combine(branch.Project.Config.ToolsConfigDirectory, "levels.meta");
            // The file check happens before profiling starts, so a missing file throws
            // FileNotFoundException with the full path as its message and logs no profile entry.
            if (!File.Exists(levelsFile))
                throw new FileNotFoundException(levelsFile);

            using (ProfileContext ctx = new ProfileContext(log, "Creating level objects."))
            {
                // The reader is given the branch environment, so values in the file are resolved
                // against that branch.
                ConfigReaderSettings settings = new ConfigReaderSettings(branch.Environment);
                using (Stream stream = File.OpenRead(levelsFile))
                {
                    XmlConfigReader reader = new XmlConfigReader(settings);
                    return (reader.ReadLevelCollection(stream));
                }
            }
        }
        #endregion // Configuration Loading Methods

        #region Ignored Connection Sources Configuration Method

            /// <summary>
            /// Creates ignored connection sources collection object.
            /// </summary>
            /// <param name="log">Log.</param>
            /// <param name="config">The configuration data to use.</param>
            /// <returns>Instance of the ignoredconnectionsources.meta configuration collection.</returns>
        public static IIgnoredConnectionSourcesConfig CreateIgnoredConnectionSourcesConfig(ILog log,
            IConfig config)
        {
            if (null == log)
            {
                throw new ArgumentNullException("log");
            }
            if (null == config)
            {
                throw new ArgumentNullException("config");
            }

            // The file sits in the "globals" subfolder, unlike levels.meta and hub.meta, which sit
            // directly in the tools config directory.
            String ignoredConnectionsFile = Path.Combine(config.ToolsConfigDirectory, "globals", "ignoredconnectionsources.meta");
            if (!File.Exists(ignoredConnectionsFile))
                throw new FileNotFoundException(ignoredConnectionsFile);

            using (ProfileContext ctx = new ProfileContext(log, "Creating ignored connection sources configuration."))
            {
                ConfigReaderSettings settings = new ConfigReaderSettings(config.Environment);
                using (Stream stream = File.OpenRead(ignoredConnectionsFile))
                {
                    XmlConfigReader reader = new XmlConfigReader(settings);
                    return reader.ReadIgnoredConnectionsSourcesConfig(stream);
                }
            }
        }
        #endregion // Ignored Connection Sources Configuration Method

        #region Project Configuration Loading and Creation Methods

        /// <summary>
        /// Create application configuration collection object.
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="project">Project object.</param>
        public static IApplicationCollection CreateApplicationConfig(ILog log, IProject project)
        {
            // No profiling context or null checks here; log and project go straight to the
            // collection.
            return new ApplicationCollection(log, project);
        }

        /// <summary>
        /// Create the export configuration object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="project">Project.</param>
        /// <param name="types">Types object.</param>
        public static Export.IExportConfig CreateExportConfig(ILog log, IProject project, ExportConfigType types)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating export config object: {0}.", types))
            {
                return (Export.Implementation.ExportConfig.Load(log, project, types));
            }
        }

        /// <summary>
        /// Create a portal configuration object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="project">Project.</param>
        public static Portal.IPortalConfig CreatePortalConfig(ILog log, IProject project, string projectPath = null)
        {
            // A null project throws NullReferenceException here, because FriendlyName is read
            // before any load; a null projectPath is passed on to PortalConfig.Load unchanged.
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Portal Configuration data: {0}.", project.FriendlyName))
            {
                return PortalConfig.Load(project, projectPath);
            }
        }

        /// <summary>
        /// Create the automation services configuration object of the project's default automation
        /// setup (AutomationConfig.GetAutomationConfig).
        /// </summary>
        /// <param name="project">Project.</param>
        public static Automation.IAutomationServicesConfig CreateAutomationServicesConfig(IProject project)
        {
            IAutomationConfig automationConfig = AutomationConfig.GetAutomationConfig(project);
            return (CreateAutomationServicesConfig(LogFactory.ApplicationLog, project, automationConfig.FullServicesConfigPath()));
        }

        /// <summary>
        /// Create a automation services configuration object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="project">Project.</param>
        public static Automation.IAutomationServicesConfig CreateAutomationServicesConfig(ITypedServiceProvider serviceProvider, ILog log, IProject project)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Automation Services Configuration data: {0}.", project.FriendlyName))
            {
                return AutomationServicesConfig.Load(serviceProvider, project);
            }
        }

        /// <summary>
        /// Create a automation services configuration object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="project">Project.</param>
        /// <param name="automationServicesFilename">of the automation services configuration file to use.</param>
        public static Automation.IAutomationServicesConfig CreateAutomationServicesConfig(ILog log, IProject project, string automationServicesFilename)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Automation Services Configuration data: {0} Using {1}", project.FriendlyName, automationServicesFilename))
            {
                return AutomationServicesConfig.Load(project, automationServicesFilename);
            }
        }

        /// <summary>
        /// Loads all automation services configurations for the given project
        /// </summary>
        public static IDictionary<String, IAutomationServicesConfig> CreateAutomationServicesConfigs(ILog log, IProject project)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Automation Services Configs Configuration data: {0}.", project.FriendlyName))
            {
                return AutomationServicesConfig.LoadAll(project);
            }
        }

        /// <summary>
        /// Create Automation Configuration objects.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="project">Project.</param>
        /// <returns>Collection of IAutomationConfig objects.</returns>
        public static IEnumerable<IAutomationConfig> CreateAutomationConfigs(ILog log, IProject project)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Automation Configs Configuration data: {0}.", project.FriendlyName))
            {
                return AutomationConfig.Load(log, project.Config);
            }
        }

        /// <summary>
        /// Create a bugstar configuration object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="project">Project.</param>
        public static IBugstarConfig CreateBugstarConfig(ILog log, IProject project)
        {
            if (null == log)
            {
                throw new ArgumentNullException("log");
            }
            if (null == project)
            {
                throw new ArgumentNullException("project");
            }

            // Here FileNotFoundException carries the full path, rather than the
            // ConfigurationException used for missing project files.
            String bugstarFile = Path.Combine(project.Config.ToolsConfigDirectory, "bugstar.xml");
            if (!File.Exists(bugstarFile))
            {
                throw new FileNotFoundException(bugstarFile);
            }

            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Bugstar config object: {0}.", project.FriendlyName))
            {
                ConfigReaderSettings settings = new ConfigReaderSettings(project.Environment);
                using (Stream stream = File.OpenRead(bugstarFile))
                {
                    XmlConfigReader reader = new XmlConfigReader(settings);
                    return reader.ReadBugstarConfig(stream);
                }
            }
        }

        /// <summary>
        /// Create the installer configuration object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="project">Project.</param>
        public static Installer.IInstallerConfig CreateInstallerConfig(ILog log, IProject project)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Installer config object."))
            {
                return (new Installer.InstallerConfig(project));
            }
        }

        /// <summary>
        /// Create a port configuration object.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="project">Project.</param>
        public static IPortConfig CreatePortConfig(ILog log, IProject project)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating port config object: {0}.", project.FriendlyName))
            {
                return (new Ports.PortConfig(log, project));
            }
        }
        #endregion // Project Configuration Loading and Creation Methods

        #region Project Summary Loading Method

        /// <summary>
        /// Load core project summary objects from configuration.  This will load all available
        /// project summary descriptions from the core project configuration file(s) found.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="environment">Environment.</param>
        public static IEnumerable<IProjectSummaryCore> LoadCoreProjectSummaries(ILog log, IEnvironment environment)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Core Project Summary objects"))
            {
                ToolsConfig tools = new ToolsConfig();
                // A new ToolsConfig searches upward from the current working directory, so the
                // result depends on where the process was started; if no root is found it throws
                // NotSupportedException.
                String configFilename = Implementation.Config.GetConfigFilename(tools.ToolsRootDirectory);
                List<IProjectSummaryCore> summaries = new List<IProjectSummaryCore>();
                if (File.Exists(configFilename))
                {
                    // Load config root and extract target information.
                    XDocument configRoot = XDocument.Load(configFilename);
                    // Only Item elements under /ConfigurationFile/Projects are read; if the file
                    // has none, the list comes back empty and no error is raised.
                    foreach (XElement projectElem in configRoot.XPathSelectElements("/ConfigurationFile/Projects/Item"))
                    {
                        summaries.Add((new ProjectSummaryCore(environment, projectElem)) as IProjectSummaryCore);
                    }
                    return (summaries);
                }
                else
                {
                    // A missing file throws ConfigurationException rather than
                    // FileNotFoundException, which differs from the other loaders in this class.
                    throw new ConfigurationException("Core project configuration file missing: '" + configFilename + "'.");
                }
            }
        }

        /// <summary>
        /// Load content-pack project summary objects from configuration.  This will load all available
        /// project content-pack description summaries from the project configuration content-packs
        /// files.
        /// </summary>
        public static IEnumerable<IProjectSummaryContentPack> LoadCoreProjectContentPackSummaries(ILog log, IEnvironment environment, String contentPacksFilename)
        {
            using (ProfileContext ctx = new ProfileContext(log, LogContext, "Creating Project Content-Pack Summary objects"))
            {
                List<IProjectSummaryContentPack> summaries = new List<IProjectSummaryContentPack>();
                if (File.Exists(contentPacksFilename))
                {
                    // Load config root and extract content-pack information.
                    XDocument configRoot = XDocument.Load(contentPacksFilename);
                    // Each Item under /ContentPacksFile/ContentPacks becomes one summary, in
                    // document order; with no items the list is empty.
                    foreach (XElement contentPackElem in configRoot.XPathSelectElements("/ContentPacksFile/ContentPacks/Item"))
                    {
                        summaries.Add((new ProjectSummaryContentPack(log, environment, contentPackElem)) as IProjectSummaryContentPack);
                    }
                    return (summaries);
                }
                else
                {
                    throw new ConfigurationException(String.Format("Project Content-Packs configuration file missing: '{0}'.", contentPacksFilename));
                }
            }
        }
        #endregion // Project Summary Loading Methods
        #region Studio Hub Methods
        #region Configuration Loading Methods

        /// <summary>
        /// Create hub configuration object; default branch for metadata files.
        /// </summary>
        /// <param name="log">Log.</param>
        /// <param name="config">The configuration data to use.</param>
        /// <returns>Instance of the hub.meta configuration collection.</returns>
        public static IHubConfig CreateHubConfig(ILog log, IConfig config)
        {
            if (null == log)
            {
                throw new ArgumentNullException("log");
            }
            if (null == config)
            {
                throw new ArgumentNullException("config");
            }

            String hubFile = Path.Combine(config.ToolsConfigDirectory, "hub.meta");
            if (!File.Exists(hubFile))
            {
                throw new FileNotFoundException(hubFile);
            }

            using (ProfileContext ctx = new ProfileContext(log, "Creating hub config object."))
            {
                ConfigReaderSettings settings = new ConfigReaderSettings(config.Environment);
                using (Stream stream = File.OpenRead(hubFile))
                {
                    XmlConfigReader reader = new XmlConfigReader(settings);
                    return (reader.ReadHubConfig(stream));
                }
            }
        }
        #endregion // Configuration Loading Methods
        #endregion // Studio Hub Methods

        #region Online Services Methods
        /// <summary>
        /// Create the online services (TELLAVO) configuration object from the tools root's
        /// globals/tellavo.meta and the user's tellavo.local.xml.
        /// </summary>
        public static TELLAVO.IROSConfig CreateTELLAVOConfig()
        {
            IToolsConfig toolsConfig = new ToolsConfig();
            return new TELLAVO.ROSConfig(
                Path.Combine(toolsConfig.ToolsConfigDirectory, "globals", TELLAVO.ROSConfig.GlobalFilename),
                Path.Combine(toolsConfig.ToolsRootDirectory, TELLAVO.ROSConfig.LocalFilename));
        }
        #endregion // Online Services Methods

        #region Environment Methods

        /// <summary>
        /// Create an environment object optionally importing configuration
        /// data.
        /// </summary>
        public static IEnvironment CreateEnvironment(ICanImportEnvironment config = null)
        {
            // With no import source, the environment starts from its default state.
            if (config != null)
            {
                return new LORVIVIO.Configuration.Implementation.Environment(config);
            }
            else
            {
                return new Implementation.Environment();
            }
        }

        #endregion 

        #region Log Factory Exception Formatters

        /// <summary>
        /// Log Factory Exception Formatter method (static).
        /// </summary>
        /// <param name="ex">Exception object.</param>
        /// <returns>Collection of strings to add to log entry.</returns>
        private static IEnumerable<String> ConfigurationExceptionFormatter(Exception ex)
        {
            ICollection<String> message = new List<String>();
            ConfigurationException configurationException = (ex as ConfigurationException);
            // Each formatter is registered for one exception type, so a mismatch here means it was
            // registered under the wrong type.
            if (null == configurationException)
            {
                System.Diagnostics.Debug.Fail("Invalid ConfigurationException.");
                throw new ArgumentException("ex");
            }

            // An empty or null filename adds no line, so the formatter can return an empty
            // collection.
            if (!String.IsNullOrEmpty(configurationException.Filename))
            {
                message.Add(String.Format("Filename: '{0}'.", configurationException.Filename));
            }

            return (message);
        }

        /// <summary>
        /// Log Factory Exception Formatter method (static).
        /// </summary>
        /// <param name="ex">Exception object.</param>
        /// <returns>Collection of strings to add to log entry.</returns>
        private static IEnumerable<String> ConfigurationVersionExceptionFormatter(Exception ex)
        {
            ICollection<String> message = new List<String>();
            ConfigurationVersionException versionException = (ex as ConfigurationVersionException);
            if (null == versionException)
            {
                System.Diagnostics.Debug.Fail("Invalid ConfigurationVersionException.");
                throw new ArgumentException("ex");
            }

            if (!String.IsNullOrEmpty(versionException.Filename))
            {
                message.Add(String.Format("Filename: '{0}'.", versionException.Filename));
            }
            // Both versions are always written, even when there is no filename, so an outdated
            // file is logged as, for example, Expected 3 and Actual 2.
            message.Add(String.Format("ExpectedVersion: '{0}'.", versionException.ExpectedVersion));
            message.Add(String.Format("ActualVersion: '{0}'.", versionException.ActualVersion));

            return (message);
        }

        #endregion // Log Factory Exception Formatters
    }

} // LORVIVIO.Configuration namespace
