using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Configuration.Installer;

namespace LORVIVIO.Configuration.Implementation
{

    /// <summary>
    /// Tools configuration class.
    /// </summary>
    [DebuggerDisplay("Config: {ToolsRootDirectory}")]
    internal class Config 
        : ConfigBase, IConfig, ICanImportEnvironment, IHasEnvironment, IConfigFile, IWritableConfig
    {
        #region Constants
        internal const int ExpectedConfigVersion = 5;
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Configuration file path.
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// Version number of the configuration XML data. [IConfig]
        /// </summary>
        public int ConfigVersion
        {
            get { return (ExpectedConfigVersion); }
        }

        /// <summary>
        /// Writeable tools version
        /// </summary>
        public IWriteableToolsVersion WriteableVersion { get; private set; }

        /// <summary>
        /// Tools version data
        /// </summary>
        public IToolsVersion Version
        {
            get { return this.WriteableVersion; }
        }

        /// <summary>
        /// Tools root Perforce depot path (e.g. x:/gta5_tools/dev).
        /// </summary>
        public String ToolsRootDirectory { get; private set; }
        
        /// <summary>
        /// Tools automation Perforce depot path for client (e.g. x:/gta5_tools/dev/common/etc/automation/content/client.xml).
        /// </summary>
        public String ToolsAutomationDirectory { get; private set; }

        /// <summary>
        /// Tools bin Perforce depot path for binary files (e.g. x:/gta5_tools/dev/bin).
        /// </summary>
        public String ToolsBinDirectory { get; private set; }

        /// <summary>
        /// Tools lib Perforce depot path for dlls related to the gui
        /// </summary>
        public String ToolsLibDirectory { get; private set; }

        /// <summary>
        /// Tools config Perforce depot path for configuration files (e.g. x:/gta5_tools/dev/bin/config.xml).
        /// </summary>
        public String ToolsConfigDirectory { get; private set; }

        /// <summary>
        /// Tools logs local directory for log files.
        /// </summary>
        public String ToolsLogsDirectory { get; private set; }

        /// <summary>
        /// Tools temporary directory path for temporary files (e.g. x:/tools/tmp).
        /// </summary>
        public String ToolsTempDirectory { get; private set; }
        
        /// <summary>
        /// Tools installer executable.
        /// </summary>
        public String ToolsInstaller { get; private set; }
        
        /// <summary>
        /// Tools quick installer executable.
        /// </summary>
        public String ToolsQuickInstaller { get; private set; }

        /// <summary>
        /// Whether file associations should always be updated.
        /// </summary>
        public bool AlwaysUpdateFileAssociations { get; set; } = true;
        #endregion // Properties

        #region Project Data Properties
        /// <summary>
        /// [Obsolete("Moving to multiple-project setup.  Use CommandOptions configured project instead.")]
        /// </summary>
        [Obsolete("Moving to multiple-project setup. Use CommandOptions " +
            "configured project instead.")]
        public IProjectCore Project { get; private set; }

        /// <summary>
        /// Collection of all defined projects.
        /// </summary>
        public IEnumerable<IProjectCore> Projects { get; private set; }

        /// <summary>
        /// Set the users current studio 
        /// </summary>
        public IStudio CurrentStudio { get; private set; }

        /// <summary>
        /// A studio object that holds information about a studio and its network configuration
        /// </summary>
        public IEnumerable<IStudio> Studios
        {
            get { return _studios; }
        }

        public IToolsBranch CurrentToolsBranch
        {
            get;
            private set;
        }

        public string DefaultEndUserToolsBranch
        {
            get;
            private set;
        }

        public IEnumerable<IToolsBranch> ToolsBranches
        {
            get { return _toolsBranches; }
        }
        #endregion // Project Data Properties

        #region User/Machine Properties
        /// <summary>
        /// When release was installed on this machine.
        /// </summary>
        public DateTime InstallTime { get; set; }

        /// <summary>
        /// Current user's username.
        /// </summary>
        public String Username { get; set; }

        /// <summary>
        /// Current machines hostname
        /// </summary>
        public String HostName { get; set; }

        /// <summary>
        /// Current user's email address.
        /// </summary>
        public String EmailAddress { get; set; }

        /// <summary>
        /// Whether this machine is an automation machine.
        /// </summary>
        public bool IsAutomationMachine { get; set; }
        #endregion // User/Machine Properties

        #region Version Control Properties

        /// <summary>
        /// Returns if version control should be used
        /// </summary>
        public bool VersionControlEnabled { get; set; }

        ///<summary>
        /// An integer value offsetting the selection of the autodesk max version. If this has a 
        /// value and its less than the number of max installations on the machine then we use the
        /// software instance at the zero index after being ordered by install path. The context
        /// menu selection will take this value into account.
        /// </summary>
        public int? AutodeskMaxInstallationSelection { get; set; }

        /// <summary>
        /// Returns the version control settings for the toolset
        /// </summary>
        public IVersionControlSettings VersionControlSettings
        {
            get { return _versionControlSettings; }
        }
        #endregion // Version Control Properties

        #region Machine Environment Properties
        /// <summary>
        /// Local environment
        /// </summary>
        public LORVIVIO.Base.IEnvironment Environment
        {
            get;
            private set;
        }

        internal string DefaultProjectName
        {
            get;
            private set;
        }

        #endregion // Machine Environment

        private readonly bool _forceUpdateHostNameAndUserStudio;
        private List<IStudio> _studios;
        private IReadOnlyCollection<IToolsBranch> _toolsBranches;
        private IVersionControlSettings _versionControlSettings;
        private string _userStudioKey;
        #region Static Controller Methods
        /// <summary>
        /// Return the "Configuration.meta" filename for a specific tools root.
        /// </summary>
        /// <param name="toolsRoot"></param>
        /// <returns></returns>
        public static String GetConfigFilename(String toolsRoot)
        {
            return (Path.Combine(toolsRoot, "Configuration.meta"));
        }
        #endregion // Static Controller Methods

        #region Constructor(s)
        /// <summary>
        /// Create configuration instance.
        /// </summary>
        public Config(ILog log) 
            : this(log, new ToolsConfig())
        {
        }

        /// <summary>
        /// Copies the paths from the tools config and then loads everything through Reload. The
        /// flag makes the host name and studio come from this machine even when local.xml stores
        /// them.
        /// </summary>
        internal Config(ILog log, IToolsConfig dynamicConfig, bool forceUpdateHostNameAndUserStudio = false)
        {
            if (null == log)
                throw (new ArgumentNullException("log"));

            if (null == dynamicConfig)
                throw (new ArgumentNullException("dynamicConfig"));

            _forceUpdateHostNameAndUserStudio = forceUpdateHostNameAndUserStudio;
            this.ToolsRootDirectory = dynamicConfig.ToolsRootDirectory;
            // Debug.Assert only fires in debug builds; the check below raises the same error in
            // release. Path.IsPathRooted also accepts a path such as "\tools" that has no drive
            // letter.
            Debug.Assert(Path.IsPathRooted(this.ToolsRootDirectory),
                String.Format("RS_TOOLSROOT ({0}) has no drive specified.  Misconfigured tools.",
                              this.ToolsRootDirectory));
            if (!Path.IsPathRooted(this.ToolsRootDirectory))
                throw new ConfigurationException(
                    String.Format(
                    "RS_TOOLSROOT ({0}) has no drive specified.  Misconfigured tools.",
                    this.ToolsRootDirectory));

            // Set before Reload so ToolsBranches is never null, even if parsing fails before the
            // branches are read.
            _toolsBranches = new List<IToolsBranch>();
            // Same path as GetConfigFilename(ToolsRootDirectory).
            this.Filename = Path.Combine(this.ToolsRootDirectory, "Configuration.meta");

            this.ToolsAutomationDirectory = dynamicConfig.ToolsAutomationDirectory;
            this.ToolsBinDirectory = dynamicConfig.ToolsBinDirectory;
            this.ToolsConfigDirectory = dynamicConfig.ToolsConfigDirectory;
            this.ToolsTempDirectory = dynamicConfig.ToolsTempDirectory;
            this.ToolsLogsDirectory = dynamicConfig.ToolsLogsDirectory;
            this.ToolsLibDirectory = dynamicConfig.ToolsLibDirectory;
            this.ToolsInstaller = Path.Combine(this.ToolsRootDirectory, "install.bat");
            this.ToolsQuickInstaller = Path.Combine(this.ToolsRootDirectory, "quick_install.bat");
            // Must exist before Reload, which ends by calling Version.Reload and
            // Import(Environment).
            this.WriteableVersion = new ToolsVersion(log, this);
            this.Environment = new Implementation.Environment(this as ICanImportEnvironment);

            // Default for machines without local.xml. ParseConfig changes it only when the stored
            // value parses as a bool.
            this.VersionControlEnabled = true;
            Reload(log);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Import this configuration's properties into a specified Environment.
        /// </summary>
        /// <param name="environment">Environment instance.</param>
        public void Import(IEnvironment environment)
        {
            // Runs at the end of every Reload, after all paths are final.
            environment.Add("toolsroot", this.ToolsRootDirectory);
            environment.Add("toolsautomation", this.ToolsAutomationDirectory);
            environment.Add("toolsbin", this.ToolsBinDirectory);
            environment.Add("toolsconfig", this.ToolsConfigDirectory);
            environment.Add("toolstemp", this.ToolsTempDirectory);
            environment.Add("toolslib", this.ToolsLibDirectory);
        }

        /// <summary>
        /// Determines which branch defined in the config this file belongs 
        /// to.  The filenames must be rooted (absolute) paths when passed in.
        /// This method handles compound branches by returning the last of the branches 
        /// found in the <paramref name="filenames"/> that contains a file.
        /// </summary>
        /// <param name="filenames">List of filenames we wish to determine the correct branches for.</param>
        /// <returns>A dictionary of branches we have determined.  Each key is the
        /// filename that was passed in, and the value is the IBranch object we've worked
        /// out that the file belongs to.  If we couldn't figure out which branch the
        /// data belongs to, we return null for that value.</returns>
        public IDictionary<string, IBranch> DetermineBranchForFilenames(IEnumerable<string> filenames)
        {
            // For each file, the branch with the longest matching prefix wins across all projects
            // and their DLC projects. A file that no branch roots maps to null. E.g. prefixes
            // "x:/proj" (7 chars) and "x:/proj/dlc/pack" (16 chars) both match
            // "x:/proj/dlc/pack/a.xml", so the 16-char branch wins.
            IDictionary<string, IBranch> branchDictionary = new Dictionary<string, IBranch>();

            foreach (string filename in filenames)
            {
                string longest = String.Empty;
                IBranch longestMatchedBranch = null;

                foreach (IProjectCore project in this.Projects)
                {

                    // First we need to check the base branches of each of the projects.
                    string possiblePrefixPath;
                    IBranch possibleBranch;
                    bool isInProjectBaseBranches =
                        GetBranchForFilename(project.Branches.Values, filename, out possibleBranch, out possiblePrefixPath);


                    // Next, check for each of the DLC Projects in each of the projects.
                    foreach (IProjectDLC dlc in project.DLCProjects)
                    {
                        string possibleDLCPrefixPath;
                        IBranch possibleDLCBranch;
                        bool isInDLCBranches = GetBranchForFilename(dlc.Branches.Values, filename,
                            out possibleDLCBranch, out possibleDLCPrefixPath);

                        // Strictly greater, so on equal prefix length the earlier match stays, and
                        // an earlier project beats a later one.
                        if (isInDLCBranches && possibleDLCPrefixPath.Length > longest.Length)
                        {
                            longest = possibleDLCPrefixPath;
                            longestMatchedBranch = possibleDLCBranch;
                        }
                    }

                    // We check this after DLC branches, in this case, if there are DLC branches that match the 
                    // file, always use that branch instead of the others.
                    
                    if (isInProjectBaseBranches && possiblePrefixPath.Length > longest.Length)
                    {
                        // Reached only when the base prefix is strictly longer than any DLC match
                        // so far. On a tie, the DLC branch of this project is kept.
                        longest = possiblePrefixPath;
                        longestMatchedBranch = possibleBranch;
                    }
                }

                // A filename given twice keeps its first entry. Keys use the default
                // case-sensitive comparer, so paths that differ only in case get separate entries.
                if (!branchDictionary.ContainsKey(filename))
                    branchDictionary.Add(filename, longestMatchedBranch);
            }

            return branchDictionary;
        }

        /// <summary>
        /// Reloads the config from the local configuration.meta file.
        /// </summary>
        public void Reload(ILog log)
        {
            // A missing main file is logged as CFG0001 before throwing.
            Debug.Assert(File.Exists(Filename), String.Format("Config XML '{0}' does not exist.", Filename));
            if (!File.Exists(Filename))
            {
                log.MessageCode(ConfigurationMessageCodes.CFG0001, Filename);
                throw new ConfigurationException(String.Format("Config XML '{0}' does not exist.", Filename));
            }

            // this local file is where the studio overrides should be stored
            String localConfigPath = Path.Combine(this.ToolsRootDirectory, "local.xml");
            // Order matters. The main file defines projects and tools branches, and
            // SetCurrentToolsBranch needs those branches. local.xml is read later so its user
            // values override the defaults.
            try
            {
                // Parse XML document.
                XDocument xmlDoc = XDocument.Load(Filename,
                    LoadOptions.SetBaseUri | LoadOptions.SetLineInfo );

                // Parse XML document.
                ParseConfig(log, xmlDoc, false);

                // We do this work with the raw XML data.
                SetCurrentToolsBranch();
            }
            catch (ConfigurationException configEx)
            {
                // An exception that is already a ConfigurationException is rethrown with its stack
                // intact. Only a missing file name is filled in.
                if (null == configEx.Filename)
                    configEx.Filename = Filename;
                throw;
            }
            catch (Exception ex)
            {
                ConfigurationException configEx = new ConfigurationException("Fatal exception loading configuration file.", ex);
                configEx.Filename = Filename;
                // Only XML syntax errors get CFG0002; other failures carry no message code.
                configEx.ConfigurationMessageCode = ex is System.Xml.XmlException ? ConfigurationMessageCodes.CFG0002 : null;
                throw configEx;
            }

            // Load in the studios
            try
            {
                // Studios must be loaded before SetCurrentStudio picks one of them.
                this.ParseStudioFile(log);
            }
            catch (Exception ex) when (!(ex is ConfigurationException))
            {
                // The filter lets a ConfigurationException, such as the missing-file error with
                // CFG0001, pass through unwrapped.
                ConfigurationException configEx = new ConfigurationException("Fatal exception trying to load studios file", ex);
                configEx.ConfigurationMessageCode = ex is System.Xml.XmlException ? ConfigurationMessageCodes.CFG0002 : null;
                throw configEx;
            }

            // Load in a local override if it exists
            if (File.Exists(localConfigPath))
            {
                // local.xml is optional. Without it, VersionControlEnabled and
                // AlwaysUpdateFileAssociations stay true, and the user fields keep their current
                // values.
                try
                {
                    // Parse local XML document.
                    XDocument localXmlDoc = XDocument.Load(
                        localConfigPath, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
                    ParseConfig(log, localXmlDoc, true);
                }
                catch (ConfigurationException configEx)
                {
                    if (null == configEx.Filename)
                        configEx.Filename = localConfigPath;
                    throw;
                }
                catch (Exception ex)
                {
                    // Any non-configuration failure here, XML syntax errors included, is reported
                    // as CFG0006.
                    LoggableMessageCode code = ConfigurationMessageCodes.CFG0006;
                    log.MessageCode(code);
                    ConfigurationException configEx = new ConfigurationException(
                        "Fatal exception loading the local configuration file. Check the log for more details", ex);
                    configEx.Filename = localConfigPath;
                    configEx.ConfigurationMessageCode = code;
                    throw configEx;
                }
            }

            // Work out the studio we are running from.
            // By default we use the ip address of this machine we are runningon to try and work this out. If we want  
            // to force studio update processes to occur (for example script file rebuilding) we update it 
            // anyway based on the ip address the script forced us to use.
            try
            {
                // Runs after local.xml because it depends on the stored studio key and the force
                // flag.
                this.SetCurrentStudio(log);
            }
            catch (Exception ex)
            {
                throw new ConfigurationException("Fatal exception trying to set the users current studio", ex);
            }

            // Reload the tools version (this will automatically reload the perforce settings also)
            this.Version.Reload(log);
            // Update Environment variables.
            Import(this.Environment);
        }

        /// <summary>
        /// Save out the local configurations modified properties
        /// </summary>
        public bool SaveLocal()
        {
            // Writes local.xml first, then each writable project's local settings. Any exception
            // is wrapped together with the local.xml path.
            String localConfigPath = Path.Combine(this.ToolsRootDirectory, "local.xml");
            try
            {
                string backupPath = Path.ChangeExtension(localConfigPath, ".xml.bak");
                // The backup is made only when none exists. It keeps the file as it was before the
                // first save, and later saves never overwrite it.
                if (File.Exists(localConfigPath) && !File.Exists(backupPath))
                    File.Copy(localConfigPath, backupPath);

                // Both the attribute format and the element format are written. ParseConfig here
                // reads only the element format.
                var xmlConfig = new XDocument(
                    // xml identifier
                    new XDeclaration("1.0", "UTF-8", "yes"),
                    // root element
                    new XElement(
                        "local",
                        new XComment("Tools Migration: old XAttribute-format but still read by LORVIVIO.Base.Configuration."),

                        new XAttribute(
                            "version", ExpectedConfigVersion
                            ),
                        new XAttribute("installtime", this.InstallTime.Ticks),

                        new XElement(
                            "user",
                            new XAttribute(
                                "username", Username
                                ),
                            new XAttribute(
                                "emailaddress", EmailAddress
                                ),
                            new XAttribute(
                                "flags", 0
                                )
                            ),

                        new XElement(
                            "scm",
                            new XAttribute(
                                "toolchain_integration", VersionControlEnabled
                                ),

                                new XElement(
                                "build",
                                new XAttribute(
                                    "workspace", VersionControlSettings.Workspace ?? String.Empty
                                    ),
                                new XAttribute(
                                    "username", VersionControlSettings.Username ?? String.Empty
                                    ),
                                new XAttribute(
                                    "server", VersionControlSettings.Server
                                    )
                                )
                            ),

                        new XComment("Tools Migration: new XElement-format."),
                        new XElement("ConfigFileVersion", ExpectedConfigVersion),
                        new XElement("InstallTime", InstallTime.Ticks),
                        new XElement("InstalledVersion", Version.ExpectedToolsVersion.Label),
                        new XElement("VersionControlEnabled",
                            new XAttribute("value", this.VersionControlEnabled)
                        ),
                        new XElement("VersionControlSettings",
                            new XElement("Server", this.VersionControlSettings.Server),
                            new XElement("Username", this.VersionControlSettings.Username),
                            new XElement("Workspace", this.VersionControlSettings.Workspace)
                        ),
                            
                        new XElement("User",
                            new XElement("Username", this.Username),
                            new XElement("HostName", this.HostName),
                            new XElement("EmailAddress", this.EmailAddress),
                            new XElement("Studio", _userStudioKey),
                            new XElement("IsAutomationMachine", this.IsAutomationMachine)
                        ),
                        new XElement("UpdateFileAssociations", AlwaysUpdateFileAssociations),
                        new XElement("AutoDeskMaxInstallationSelection", AutodeskMaxInstallationSelection)
                    )
                );
                // A null AutodeskMaxInstallationSelection is written as an empty element.
                // ParseConfig reads it back as null because Int32.TryParse fails on empty text.
                xmlConfig.Save(localConfigPath);

                bool writtenOk = true;
                // &= does not short-circuit, so every project is saved even after one reports
                // failure. The result is false if any of them failed.
                foreach (IWritableProject writableProject in Projects.OfType<IWritableProject>())
                    writtenOk &= writableProject.SaveLocal();

                return writtenOk;
            }
            catch (Exception ex)
            {
                throw new ConfigurationException("Failed to save local config.", ex)
                {
                    Filename = localConfigPath
                };
            }
        }

        /// <summary>
        /// Set version control settings for the toolset
        /// </summary>
        public void SetVersionControlSettings(string server, string username, string workspace)
        {
            // Replaces the settings in memory only; they reach local.xml on the next SaveLocal.
            _versionControlSettings = new VersionControlSettings(server, username, workspace);
        }

        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Parse configuration from XML document.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="xmlDoc">XML Document.</param>
        /// <param name="local">Indicates whether this XML document is the local config version (true), or not.</param>
        private void ParseConfig(ILog log, XDocument xmlDoc, bool local)
        {
            // The main file supplies projects, the default project and tools branches. local.xml
            // supplies per-user values that override defaults.
            if (!local)
            {
                // Is this a multiple project (config -7.0), or a single project (config -6.0) configuration file.
                IEnumerable<XElement> xmlProjects =
                    xmlDoc.XPathSelectElements("/ConfigurationFile/Projects/Item");
                // Projects/Item marks a multi-project file; otherwise a single Project element is
                // read.
                if (null != xmlProjects && xmlProjects.Any())
                {
                    XElement xmlDefaultProjectElem =
                        xmlDoc.XPathSelectElement("/ConfigurationFile/DefaultProject");

                    List<IProjectCore> projects = new List<IProjectCore>();
                    foreach (XElement xmlProject in xmlProjects)
                    {
                        // Each project is reloaded as soon as it is parsed.
                        IProjectCore core = new ProjectCore(log, this, xmlProject);
                        core.Reload(log);
                        projects.Add(core);
                    }
                    Debug.Assert(projects.Any(), "No projects defined.");
                    this.Projects = projects;

                    // Get default project name.
                    if ((null != xmlDefaultProjectElem)
                        && (!String.IsNullOrWhiteSpace(xmlDefaultProjectElem.Value)))
                    {
                        Debug.Assert(this.Projects.FirstOrDefault(p => p.Name.Equals(xmlDefaultProjectElem.Value)) != null,
                            "Default Project Element not defined.");

                        // The project lookup below compares this name ordinally and
                        // case-sensitively.
                        this.DefaultProjectName = xmlDefaultProjectElem.Value;
                    }
                    else
                    {
                        // When the element is missing or blank, DefaultProjectName keeps any
                        // earlier value and the miss is only logged as CFG0003.
                        log.MessageCode(ConfigurationMessageCodes.CFG0003,
                            "No default project configuration element defined.");
                    }
                }
                else
                {
                    XElement xmlProject = xmlDoc.XPathSelectElement("/ConfigurationFile/Project");
                    if (null != xmlProject)
                    {
                        this.Projects = new List<IProjectCore>(
                            new IProjectCore[] { new ProjectCore(log, this, xmlProject) });
                        this.DefaultProjectName = this.Projects.First().Name;
                    }
                }

                Debug.Assert(!String.IsNullOrEmpty(DefaultProjectName), "Failed to set default project name.");
                // If neither project form was found on the first load, Projects is still null and
                // this call throws. Reload reports that as a fatal load error. No name match gives
                // null.
                this.Project = this.Projects.FirstOrDefault(p => p.Name.Equals(DefaultProjectName));

                // Parse the tools branches
                List<IToolsBranch> toolsBranches = new List<IToolsBranch>();
                foreach (XElement branchElem in xmlDoc.XPathSelectElements("/ConfigurationFile/ToolsBranches/Item"))
                {
                    // A malformed branch item is logged and skipped instead of failing the whole
                    // load.
                    try
                    {
                        toolsBranches.Add(new ToolsBranch(this, branchElem));
                    }
                    catch (Exception ex)
                    {
                        log.ToolError("Failed to parse Tools Branch configuration data: {0}.", ex.Message);
                    }
                }

                // The top-level element takes priority over one nested under ToolsBranches. With
                // neither, the default is an empty string.
                XElement defaultToolsBranch = xmlDoc.XPathSelectElement("/ConfigurationFile/DefaultEndUserToolsBranch");
                if (defaultToolsBranch == null)
                    defaultToolsBranch = xmlDoc.XPathSelectElement("/ConfigurationFile/ToolsBranches/DefaultEndUserToolsBranch");
                DefaultEndUserToolsBranch = (defaultToolsBranch != null ? defaultToolsBranch.Value : string.Empty);
                // Replaced as a whole, so branches from an earlier Reload do not accumulate.
                _toolsBranches = new System.Collections.ObjectModel.ReadOnlyCollection<IToolsBranch>(toolsBranches);
            }
            else
            {
                // Override some common configuration data.
                XElement xmlUserElem = xmlDoc.XPathSelectElement("/local/User");
                if (xmlUserElem != null)
                {
                    this.Username = xmlUserElem.GetSubElementValue<string>("Username", null);
                    this.EmailAddress = xmlUserElem.GetSubElementValue<string>("EmailAddress", null);
                    
                    
                    // We want to let the overrides file wipe out the Hostname and studio we have stored based on currently
                    // being on this machine or studio. This will allow it to be overriden on a per project basis. We deliberately want this
                    // to be local as it allows the next if statement to double up as an override functionality.
                    this.HostName = xmlUserElem.GetSubElementValue<String>("HostName", null);
                    // A stored host name is kept unless it is empty or the constructor forced an
                    // update. In those cases the DNS host name is used, and a DNS failure becomes
                    // CFG0007.
                    if (this._forceUpdateHostNameAndUserStudio || String.IsNullOrEmpty(this.HostName))
                    {
                        try
                        {
                            this.HostName = System.Net.Dns.GetHostName();
                        }
                        catch (Exception ex)
                        {
                            throw new ConfigurationException("There was no Hostname defined in the local configuration file, and there was an exception trying to determine the DNS hostname", ex)
                            {
                                ConfigurationMessageCode = ConfigurationMessageCodes.CFG0007
                            };
                        }
                    }


                    // Read here but applied in SetCurrentStudio, which uses it only when the
                    // update is not forced.
                    this._userStudioKey = xmlUserElem.GetSubElementValue<String>("Studio", null);


                    this.IsAutomationMachine = xmlUserElem.GetSubElementValue<bool>("IsAutomationMachine", false);
                }

                // Parse out whether we should enable the version control integration
                XElement xmlVersionControlIntegration = xmlDoc.XPathSelectElement("/local/VersionControlEnabled");
                if (xmlVersionControlIntegration != null)
                {
                    XAttribute xmlValue = xmlVersionControlIntegration.Attribute("value");
                    bool vcInt = true;
                    // Boolean.TryParse accepts "true" or "false" in any case, but not "1" or "0".
                    // A missing or unparsable value keeps the current setting.
                    if (xmlValue != null && Boolean.TryParse(xmlValue.Value, out vcInt))
                    {
                        this.VersionControlEnabled = vcInt;
                    }
                }

                XElement xmlVersionControlSettings = xmlDoc.XPathSelectElement("/local/VersionControlSettings");
                if (xmlVersionControlSettings != null)
                {
                    try
                    {
                        // A bad settings element is logged, and the previous settings are kept.
                        _versionControlSettings = new VersionControlSettings(xmlVersionControlSettings);
                    }
                    catch (Exception ex)
                    {
                        log.ToolError("Failed to parse version control settings configuration data: {0}.", ex.Message);
                    }
                }

                XElement xmlInstallTime = xmlDoc.XPathSelectElement("/local/InstallTime");
                if (null != xmlInstallTime)
                {
                    // Ticks are 100 ns units, as SaveLocal writes them: 10,000,000 is one second
                    // after DateTime.MinValue. Text that does not parse leaves InstallTime
                    // unchanged. A parsable number outside DateTime's range throws and fails the
                    // load.
                    Int64 tmpTicks = 0;
                    if (Int64.TryParse(xmlInstallTime.Value, out tmpTicks))
                    {
                        this.InstallTime = new DateTime(tmpTicks);
                    }
                }
                XElement xmlUpdateFileAssociations = xmlDoc.XPathSelectElement("/local/UpdateFileAssociations");
                Boolean updateFileAssociations;
                // A missing or unparsable value resets this to true instead of keeping the earlier
                // value.
                if (null != xmlUpdateFileAssociations && Boolean.TryParse(xmlUpdateFileAssociations.Value, out updateFileAssociations))
                {
                    AlwaysUpdateFileAssociations = updateFileAssociations;
                }
                else
                {
                    AlwaysUpdateFileAssociations = true;
                }

                XElement xmlMaxInstallSelection = xmlDoc.XPathSelectElement("/local/AutoDeskMaxInstallationSelection");
                int maxInstallSelection;
                // Missing, empty or non-integer text gives null.
                if (null != xmlMaxInstallSelection && Int32.TryParse(xmlMaxInstallSelection.Value, out maxInstallSelection))
                {
                    AutodeskMaxInstallationSelection = maxInstallSelection;
                }
                else
                {
                    AutodeskMaxInstallationSelection = null;
                }
            }
        }

        /// <summary>
        /// Parses all of the studios defined in the studio file
        /// </summary>
        /// <param name="log"></param>
        private void ParseStudioFile(ILog log)
        {
            // Cleared on every call, so a reload does not duplicate studios.
            this._studios = new List<IStudio>();
            string studioFileLoc = Path.Combine(this.ToolsConfigDirectory, "globals", "studios.meta");
            if (!File.Exists(studioFileLoc))
            {
                LoggableMessageCode code = ConfigurationMessageCodes.CFG0001;
                log.MessageCode(code, studioFileLoc);
                throw new ConfigurationException("Studio configuration file does not exist") { Filename = studioFileLoc, ConfigurationMessageCode = code };
            }

            // Loaded without line info, unlike the main and local files.
            XDocument xmlDoc = XDocument.Load(studioFileLoc);
            foreach (XElement xmlStudioItem in xmlDoc.XPathSelectElements("/StudioFile/Studios/Item"))
            {
                this._studios.Add(new Studio(log, xmlStudioItem));
            }
        }

        /// <summary>
        /// Determines the correct tools branch from the tools root
        /// </summary>
        private void SetCurrentToolsBranch()
        {
            Debug.Assert(ToolsBranches.Any(), "No Tools Branches defined.");
            // With no branches, the earlier CurrentToolsBranch is kept.
            if (ToolsBranches.None())
                return;

            // Exact, case-insensitive match on the whole root path, so "x:/tools" and "x:/tools/"
            // differ. No match sets CurrentToolsBranch to null.
            this.CurrentToolsBranch = ToolsBranches.FirstOrDefault(
                tb => tb.ToolsRootDirectory.Equals(this.ToolsRootDirectory, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Work out what studio we are running from
        /// </summary>
        private void SetCurrentStudio(ILog log)
        {
            Debug.Assert(Studios.Any(), "No studio objects.");
            // With no studios, CurrentStudio keeps its earlier value, which is null on the first
            // load.
            if (Studios.None())
                return;


            // First we go by the studio that is specified for us (if its set), if not found then we fall back onto FQDN/IP comparisons.
            if (!this._forceUpdateHostNameAndUserStudio && !string.IsNullOrEmpty(this._userStudioKey)) 
            {
                // Names compare ordinally and case-sensitively. An unknown name only gets a
                // warning, and the address lookup below then runs.
                IStudio chosenStudio = Studios.FirstOrDefault(s => s.Name == this._userStudioKey);
                if (chosenStudio != null)
                {
                    this.CurrentStudio = chosenStudio;
                    return;
                }
                else
                {
                    log.Warning("Studio with Name: " + this._userStudioKey + " not found in studio collection, falling back to using IP Adresses to determine studio.");
                }
            }


            // Determine our FQDN address and resolve it to our IP Address(es).
            IPHostEntry hostEntry;
            try
            {
                // A DNS failure is logged and rethrown; Reload wraps it in a
                // ConfigurationException.
                hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            }
            catch (Exception ex)
            {
                log.ToolException(new Exception("Exception trying to determine DNS host name", ex), "Exception trying to determine DNS host name");
                throw;
            }

            // This isn't ideal as it doesn't deal with a wireless network or other network cards
            // being present, for things like this.
            IPAddress domainAddress = null;
            try
            {
                // Only IPv4 addresses on interfaces that have a DNS suffix count here.
                List<IPAddress> domainAddresses = new List<IPAddress>(
                    NetworkInterface.GetAllNetworkInterfaces().
                        Where(i => !String.IsNullOrEmpty(i.GetIPProperties().DnsSuffix)).
                        SelectMany(i => i.GetIPProperties().UnicastAddresses).
                        Where(a => (a.Address.AddressFamily == AddressFamily.InterNetwork)).
                        Select(a => a.Address));
                // The filter applies only when exactly one such address exists. With none or
                // several, every IPv4 host address is tried.
                if (1 == domainAddresses.Count)
                {
                    domainAddress = domainAddresses.First();
                }
            }
            catch (Exception ex)
            {
                // Errors while listing interfaces are only logged, and the filter stays off.
                log.ToolException(new Exception("Exception trying to determine IP Address on Domain ", ex), "Exception trying to determine Domain IP Address");
            }

            foreach (IPAddress address in hostEntry.AddressList)
            {
                if (!(address.AddressFamily == AddressFamily.InterNetwork))
                    continue;

                if (domainAddress != null)
                {
                    if (!domainAddress.Equals(address))
                        continue;
                }

                // First match wins, in host-address order and then studio file order. The key is
                // stored so SaveLocal writes the chosen studio. With no match, CurrentStudio is
                // left unchanged.
                foreach (IStudio studio in this.Studios)
                {
                    foreach (IPNetwork network in studio.IPNetworks)
                    {
                        if (network.ContainsAddress(address))
                        {
                            this.CurrentStudio = studio;
                            this._userStudioKey = studio.Name;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Helper method to determine the path and branch we are looking for from a list of branches and the filename.
        /// </summary>
        /// <param name="branches"></param>
        /// <param name="filename"></param>
        /// <param name="branch"></param>
        /// <param name="prefixPath"></param>
        /// <returns></returns>
        private bool GetBranchForFilename(IEnumerable<IBranch> branches, string filename, out IBranch branch, out string prefixPath)
        {
            // Starts empty, so a branch that matches with an empty prefix is never chosen (0 is
            // not greater than 0).
            string prefixPathLocal = String.Empty;
            IBranch branchLocal = null;

            // Iterate over each branch to determine if the file is rooted in
            // the branch and if this belongs to the longest matched branch.
            foreach (IBranch branchEnumerator in branches)
            {
                string tempPrefixPath;
                if (branchEnumerator.IsRootedPath(filename, out tempPrefixPath))
                {
                    // On equal length, the branch listed first is kept.
                    if (tempPrefixPath.Length > prefixPathLocal.Length)
                    {
                        prefixPathLocal = tempPrefixPath;
                        branchLocal = branchEnumerator;
                    }
                }
            }

            if (branchLocal != null)
            { 
                prefixPath = prefixPathLocal;
                branch = branchLocal;
                return true;
            }
            else
            {
                branch = null;
                // Empty rather than null, because callers read prefixPath.Length.
                prefixPath = String.Empty;
                return false;
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Configuration.Implementation namespace
