/*
 * Builds a read-only tools configuration from a tools config object and three XML files. The main
 * Configuration.meta sits under the tools root, studios.meta under the config directory's globals
 * folder, and an optional local.xml holds per-user settings. The constructor copies directory
 * paths, derives filenames from the tools root, then calls Reload. Reload parses the main file
 * into one project and one tools branch, loads the studio list, applies the user settings, then
 * picks the current studio. SetCurrentStudio reads both _studios and _userStudioKey, so it must
 * run after the studio file and local.xml have been parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Launcher.MinimalConfig
{
    public class ConfigMinimal : 
        IConfig
    {
        #region Private Members
        /// <summary>
        /// Backs Studios; ParseStudioFile replaces it with a fresh list on every Reload.
        /// </summary>
        private List<IStudio> _studios;

        /// <summary>
        /// Studio name read from local.xml; Reload never clears it, so when local.xml is absent a
        /// value from an earlier load stays in force. SetCurrentStudio overwrites it with the name
        /// of a studio matched by IP address.
        /// </summary>
        private string _userStudioKey;
        #endregion // Private Members

        #region Public Properties

        public int ConfigVersion
        {
            get { throw new NotImplementedException(); }
        }

        public string DefaultEndUserToolsBranch
        {
            get { throw new NotImplementedException(); }
        }

        public IEnvironment Environment { get; }

        public string Filename { get; }

        public DateTime InstallTime
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerable<IStudio> Studios
        {
            get { return _studios; }
        }

        public string ToolsAutomationDirectory { get; }

        public string ToolsBinDirectory { get; }

        public string ToolsConfigDirectory { get; }

        public string ToolsInstaller { get; }

        public string ToolsLibDirectory { get; }

        public string ToolsLogsDirectory { get; }

        public string ToolsQuickInstaller { get; }

        public string ToolsRootDirectory { get; }

        public string ToolsTempDirectory { get; }

        public IToolsVersion Version
        {
            get { throw new NotImplementedException(); }
        }

        public bool VersionControlEnabled { get; }

        public IVersionControlSettings VersionControlSettings
        {
            get { throw new NotImplementedException(); }
        }

        #endregion // Public Properties

        #region Properties
        /// <summary>
        /// Left unchanged by SetCurrentStudio when neither the studio name nor any IP address
        /// matches, so it is null after a first load with no match.
        /// </summary>
        public IStudio CurrentStudio { get; private set; }

        public IToolsBranch CurrentToolsBranch { get; private set; }

        /// <summary>
        /// Email address of the local user.
        /// </summary>
        /// <remarks>
        /// This is useful for publishing notifications of events to users.
        /// </remarks>
        public string EmailAddress { get; private set; }

        /// <summary>
        /// Name of the machine hosting the config.
        /// </summary>
        public string HostName { get; private set; }

        /// <summary>
        /// Whether or not the config is running as part of an Automation Machine
        /// </summary>
        public bool IsAutomationMachine { get; private set; }

        /// <summary>
        /// The single project parsed from /ConfigurationFile/Project; Projects is a one-element
        /// list holding this same object.
        /// </summary>
        public IProjectCore Project { get; private set; }

        public IEnumerable<IProjectCore> Projects { get; private set; }

        public IEnumerable<IToolsBranch> ToolsBranches { get; private set; }

        public string Username { get; private set; }

        #endregion // Properties

        #region Internal Properties
        internal string DefaultProjectName { get; private set; }
        #endregion // Internal Properties

        #region Constructor(s)
        /// <summary>
        /// ToolsRootDirectory is set first because Filename and both installer paths are derived
        /// from it. Reload runs last because it needs Filename, ToolsConfigDirectory and
        /// Environment. Example: a root of C:\tools gives Filename C:\tools\Configuration.meta.
        /// </summary>
        public ConfigMinimal(ILog log, IToolsConfig toolsConfig)
        {
            this.ToolsRootDirectory = toolsConfig.ToolsRootDirectory;
            this.Filename = System.IO.Path.Combine(this.ToolsRootDirectory, "Configuration.meta");

            this.ToolsAutomationDirectory = toolsConfig.ToolsAutomationDirectory;
            this.ToolsBinDirectory = toolsConfig.ToolsBinDirectory;
            this.ToolsConfigDirectory = toolsConfig.ToolsConfigDirectory;
            this.ToolsTempDirectory = toolsConfig.ToolsTempDirectory;
            this.ToolsLogsDirectory = toolsConfig.ToolsLogsDirectory;
            this.ToolsLibDirectory = toolsConfig.ToolsLibDirectory;

            this.ToolsInstaller = System.IO.Path.Combine(this.ToolsRootDirectory, "install.bat");
            this.ToolsQuickInstaller = System.IO.Path.Combine(this.ToolsRootDirectory, "quick_install.bat");

            // The environment receives this object before Reload, when the path properties are
            // already set but Project is still null.
            this.Environment = new EnvironmentMinimal(this);

            this.VersionControlEnabled = true;

            Reload(log);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public IDictionary<string, IBranch> DetermineBranchForFilenames(IEnumerable<string> filenames)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Exports the six tool directories under fixed keys; Filename and the installer paths are
        /// not exported.
        /// </summary>
        public void Import(IEnvironment environment)
        {
            environment.Add("toolsroot", this.ToolsRootDirectory);
            environment.Add("toolsautomation", this.ToolsAutomationDirectory);
            environment.Add("toolsbin", this.ToolsBinDirectory);
            environment.Add("toolsconfig", this.ToolsConfigDirectory);
            environment.Add("toolstemp", this.ToolsTempDirectory);
            environment.Add("toolslib", this.ToolsLibDirectory);
        }

        /// <summary>
        /// Reload project information from the main xml file and local override file.
        /// </summary>
        public void Reload(ILog log)
        {
            // The existence check comes before any parsing, so a missing main file leaves all
            // earlier state untouched.
            if (!System.IO.File.Exists(this.Filename))
                throw new ConfigurationException(
                    String.Format("Config XML '{0}' does not exist.", this.Filename));

            System.Xml.Linq.XDocument xmlConfig = System.Xml.Linq.XDocument.Load(
                this.Filename, System.Xml.Linq.LoadOptions.SetBaseUri | System.Xml.Linq.LoadOptions.SetLineInfo);
            // The main file is parsed first because it creates Project and the tools branch. The
            // local parse only touches user fields, so its position relative to the studio file
            // does not matter.
            ParseConfig(log, xmlConfig, false);
            ParseStudioFile(log);
            
            // Load config overrides local-specific file.
            String localConfigFileName = System.IO.Path.Combine(this.ToolsRootDirectory, "local.xml");
            // local.xml is optional; without it Username, EmailAddress, HostName and
            // IsAutomationMachine keep earlier values, which are null or false on the first load.
            if (System.IO.File.Exists(localConfigFileName))
            {
                System.Xml.Linq.XDocument xmlLocalConfig = System.Xml.Linq.XDocument.Load(
                    localConfigFileName, System.Xml.Linq.LoadOptions.SetBaseUri | System.Xml.Linq.LoadOptions.SetLineInfo);
                ParseConfig(log, xmlLocalConfig, true);
            }

            // Establish current Studio settings.
            SetCurrentStudio(log);
        }

        #endregion // Controller Methods

        #region Private Methods

        /// <summary>
        /// Works in two modes. Non-local mode requires /ConfigurationFile/Project and replaces
        /// Project, Projects, DefaultProjectName, CurrentToolsBranch and ToolsBranches. Local mode
        /// reads child elements of /local/User, and a missing User node changes nothing.
        /// </summary>
        private void ParseConfig(ILog log, System.Xml.Linq.XDocument xmlDoc, bool local)
        {
            if (!local)
            {
                System.Xml.Linq.XElement xmlProjectsNode =
                    xmlDoc.XPathSelectElement("/ConfigurationFile/Project");

                if (null == xmlProjectsNode)
                    throw new ConfigurationException("Failed to load project data.");

                this.Project = new ProjectMinimal(log, this, xmlProjectsNode);
                // The project's own Reload runs immediately and reads the project file the element
                // points to, so an exception there aborts this config's Reload as well.
                this.Project.Reload(log);
                this.Projects = new List<IProjectCore>() { this.Project };
                this.DefaultProjectName = this.Project.Name;

                // Created after Project is assigned; ToolsBranches is a one-element list holding
                // this same branch.
                this.CurrentToolsBranch = new ToolsBranchMinimal(this);
                this.ToolsBranches = new List<IToolsBranch>() { CurrentToolsBranch };
            }
            else // User Settings
            {
                System.Xml.Linq.XElement xmlUserNode = xmlDoc.XPathSelectElement("/local/User");
                if (null != xmlUserNode)
                {
                    this.Username = xmlUserNode.GetSubElementValue<String>("Username", null);
                    this.EmailAddress = xmlUserNode.GetSubElementValue<String>("EmailAddress", null);
                    this.HostName = xmlUserNode.GetSubElementValue<String>("HostName", null);
                    // Falls back to the machine's DNS host name when the element is missing or
                    // empty.
                    if (String.IsNullOrEmpty(this.HostName))
                        this.HostName = System.Net.Dns.GetHostName();

                    // This is the Name of the Studio - we do not keep the actual Studio object; we lookup against
                    // the Studios collection.
                    _userStudioKey = xmlUserNode.GetSubElementValue<String>("Studio", null);

                    // Defaults to false when the element is absent.
                    this.IsAutomationMachine = xmlUserNode.GetSubElementValue<bool>("IsAutomationMachine", false);
                }
            }
        }
        
        /// <summary>
        /// Parse the studio configuration file.
        /// </summary>
        private void ParseStudioFile(ILog log)
        {
            // Replaced on each call, so studios from a previous load are discarded before the file
            // check, which can throw.
            _studios = new List<IStudio>();

            // Load the Studio configuration.
            String studioFilename = System.IO.Path.Combine(this.ToolsConfigDirectory, "globals", "studios.meta");
            // The thrown exception carries the path that was checked in its Filename property.
            if (!System.IO.File.Exists(studioFilename))
                throw new ConfigurationException("Studio configuration file does not exist") { Filename = studioFilename };

            System.Xml.Linq.XDocument xmlDocStudios = System.Xml.Linq.XDocument.Load(studioFilename);
            // Each /StudioFile/Studios/Item becomes one StudioMinimal in document order; a file
            // with no items gives an empty list.
            IEnumerable<System.Xml.Linq.XElement> studioElements =
                xmlDocStudios.XPathSelectElements("/StudioFile/Studios/Item");
            foreach (System.Xml.Linq.XElement xmlStudioElem in studioElements)
                _studios.Add(new StudioMinimal(log, xmlStudioElem));
        }

        /// <summary>
        /// Determine which studio we're currently working in.
        /// </summary>
        private void SetCurrentStudio(ILog log)
        {
            // Name lookup comes first and uses exact, case-sensitive equality; the first matching
            // studio wins. An unknown name logs a warning and falls through to IP matching.
            if (!String.IsNullOrEmpty(_userStudioKey))
            {
                // Read our Studio key from the User configuration file.
                IStudio studio = Studios.FirstOrDefault(s => (s.Name == _userStudioKey));
                if (null != studio)
                {
                    this.CurrentStudio = studio;
                    return;
                }
                else
                {
                    log.Warning("Studio with Name: {0} not found in studio collection, falling back to using IP Addresses to determine studio.",
                        _userStudioKey);
                }
            }

            System.Net.IPHostEntry ipEntry;
            try
            {
                // A DNS failure is logged and rethrown, which aborts Reload.
                ipEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            }
            catch (Exception e)
            {
                log.ToolException(new Exception("Exception trying to determine DNS host name", e),
                    "Exception trying to determine DNS host name");
                throw;
            }

            System.Net.IPAddress studioDomainIpAddress = null;
            // The domain address is chosen only when exactly one IPv4 unicast address exists
            // across all interfaces that have a DNS suffix. With zero or several it stays null,
            // and every IPv4 address of the host entry is tried. An enumeration failure is logged
            // and swallowed, which also leaves it null.
            try
            {
                // Work out the IP for this machine on the domain so can use it later
                List<System.Net.IPAddress> addresses =
                    (from networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                     where !String.IsNullOrEmpty(networkInterface.GetIPProperties().DnsSuffix)
                     from address in networkInterface.GetIPProperties().UnicastAddresses
                     where address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                     select address.Address).ToList();

                if (addresses.Count == 1)
                {
                    studioDomainIpAddress = addresses.First();
                }
            }
            catch (Exception ex)
            {
                log.ToolException(new Exception("Exception trying to determine IP Address on Domain ", ex),
                    "Exception trying to determine Domain IP Address");
            }

            // Host addresses form the outer loop, then studios, then their networks, so the first
            // network containing the first eligible address wins. Example: the host entry lists
            // two IPv4 addresses and the domain address equals the second; the first is skipped
            // and only the second is tested.
            foreach (System.Net.IPAddress ip in ipEntry.AddressList)
            {
                if (System.Net.Sockets.AddressFamily.InterNetwork == ip.AddressFamily)
                {
                    if (studioDomainIpAddress != null && !studioDomainIpAddress.Equals(ip))
                    {
                        continue;
                    }

                    foreach (IStudio studio in Studios)
                    {
                        foreach (IPNetwork network in studio.IPNetworks)
                        {
                            if (network.ContainsAddress(ip))
                            {
                                this.CurrentStudio = studio;
                                // Records the matched studio's name so the key reflects the studio
                                // actually chosen. If no network matches, the method returns with
                                // CurrentStudio unchanged.
                                _userStudioKey = studio.Name;
                                return;
                            }
                        }
                    }
                }
            }
        }
        #endregion // Private Methods
    }
}
