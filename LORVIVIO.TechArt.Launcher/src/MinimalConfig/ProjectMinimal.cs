using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Mail;
using System.Xml.XPath;

using LORVIVIO.Base;
using LORVIVIO.Base.Logging;

using XAttribute = System.Xml.Linq.XAttribute;
using XElement = System.Xml.Linq.XElement;
using XDocument = System.Xml.Linq.XDocument;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Net;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;

namespace LORVIVIO.TechArt.Launcher.MinimalConfig
{
    /// <summary>
    /// Project loaded from a summary element, then from the project file and its optional local
    /// file. Branches and the default branch name come only from the project file.
    /// </summary>
    public class ProjectMinimal : 
        IProjectCore
    {
        #region Constants
        /// <summary>
        /// Project variables are also published under this prefix and under the tu_or_core_ prefix,
        /// so the same values can be reached by any of these names.
        /// </summary>
        protected const string CORE_PROJECT_PREFIX = "core_";

        private const string TU_OR_CORE_PROJECT_PREFIX = "tu_or_core_";
        private static readonly String XML_ATTR_BRANCH_DEFAULT = "default";
        private static readonly String XML_ATTR_CACHE_DIRECTORY = "cache";

        private static readonly String XML_ELEM_CACHE_DIRECTORY = "CacheDirectory";

        private static readonly String XML_ELEM_LOCAL = "local";
        private static readonly String XML_ELEM_PROJECT = "project";

        private static readonly String XML_ELEMENT_CONFIGURATION_FILENAME = "ConfigurationFilename";

        private static readonly String XML_ELEMENT_FRIENDLY_NAME = "FriendlyName";

        private static readonly String XML_ELEMENT_KEY = "Key";

        private static readonly String XML_ELEMENT_LOCAL_CONFIGURATION_FILENAME = "LocalConfigurationFilename";
        private static readonly String XML_ELEMENT_ROOT_DIRECTORY = "RootDirectory";
        #endregion // Constants

        #region Public Members
        /// <summary>
        /// Cache directory for the project.
        /// </summary>
        public string CacheDirectory
        {
            // Substituted and made absolute on every read. The setter stores the raw text, which
            // may hold $(...) variables.
            get { return System.IO.Path.GetFullPath(this.Environment.Subst(this._cacheDirectory)); }
            set { this._cacheDirectory = value; }
        }

        /// <summary>
        /// Asset prefix override for the project.
        /// </summary>
        public IAssetPrefix AssetPrefix
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Directory where the tools service and its tasks store data
        /// </summary>
        public string AutomationDataDirectory
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Collection of branch data for the project.
        /// </summary>
        public IDictionary<string, IBranch> Branches { get; private set; }

        /// <summary>
        /// Reference to the global tools configuration data.
        /// </summary>
        public IConfig Config { get; private set; }

        /// <summary>
        /// Default platform mapping to doa for builds.
        /// </summary>
        public IDictionary<Platform.Platform, bool> DefaultPlatforms
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Collection of DLC projects that are language compatible with this one.
        /// </summary>
        public IEnumerable<IProjectDLC> DLCProjects
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Environment object.
        /// </summary>
        public IEnvironment Environment { get; }

        /// <summary>
        /// Filename of the project key file.
        /// </summary>
        public string Filename
        {
            // May still hold unresolved variables. Reload rejects it unless substitution yields a
            // rooted path.
            get { return (this.Environment.Subst(this._configurationFilename)); }
        }

        /// <summary>
        /// Set of remote related boolean flags (denotes the disabling/enabling of features).
        /// </summary>
        public IForceFlags ForceFlags
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Pretty printable name of the project.
        /// </summary>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// Returns whether or not this project has its levels defined in its config file.
        /// </summary>
        public bool HasLevels
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Project labels.
        /// </summary>
        /// <remarks>
        /// Key'ed off the label name.
        /// </remarks>
        public IDictionary<Label, string> Labels
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Filename of the local project file.
        /// </summary>
        public string LocalFilename
        {
            get { return (this.Environment.Subst(this._localConfigurationFilename)); }
        }

        /// <summary>
        /// Name key of the project.
        /// </summary>
        public string Name { get; private set; }

        public IProjectSummaryCore ProjectSummary
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Root directory for the project.
        /// </summary>
        /// <remarks>
        /// This can be an environment variable containing the path.
        /// </remarks>
        public string RootDirectory
        {
            get { return (this.Environment.Subst(this._rootDirectory)); }
        }

        /// <summary>
        /// Generic bugstar escalation contacts for pipeline issues.
        /// </summary>
        public IEnumerable<MailAddress> ToolsEmailAddresses
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Vault directory for this project.
        /// </summary>
        public string VaultDirectory
        {
            get { throw new System.NotImplementedException(); }
        }

        public string DefaultBranchName { get; set; }

        /// <summary>
        /// The branch named by DefaultBranchName; null when there is none.
        /// </summary>
        public IBranch DefaultBranch
        {
            get
            {
                IBranch branch;
                return (this.DefaultBranchName != null && this.Branches.TryGetValue(this.DefaultBranchName, out branch) ? branch : null);
            }
        }
        #endregion // Public Members

        #region Private Members
        private readonly string _configurationFilename;
        
        private readonly string _localConfigurationFilename;

        private readonly string _rootDirectory;

        private string _cacheDirectory;
        #endregion // Private Members

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="config">Global configuration data.</param>
        /// <param name="xmlProjectSummary">Project summary in XML.</param>
        public ProjectMinimal(ILog log, IConfig config, XElement xmlProjectSummary)
        {
            this.Config = config;            
            // Separate from the config's environment. Reload clears it and refills it from the
            // config and this project.
            this.Environment = new EnvironmentMinimal();
            this.Branches = new Dictionary<string, IBranch>();

            XElement xmlKey = xmlProjectSummary.Element(XML_ELEMENT_KEY);
            if (null != xmlKey)
                this.Name = xmlKey.Value;

            XElement xmlFriendlyName = xmlProjectSummary.Element(XML_ELEMENT_FRIENDLY_NAME);
            if (null != xmlFriendlyName)
                this.FriendlyName = xmlFriendlyName.Value;

            XElement xmlConfigFilename = xmlProjectSummary.Element(XML_ELEMENT_CONFIGURATION_FILENAME);
            if (null != xmlConfigFilename)
                this._configurationFilename = xmlConfigFilename.Value;

            XElement xmlRoot = xmlProjectSummary.Element(XML_ELEMENT_ROOT_DIRECTORY);
            if (null != xmlRoot)
                this._rootDirectory = xmlRoot.Value;

            XElement xmlLocalConfigFilename = xmlProjectSummary.Element(XML_ELEMENT_LOCAL_CONFIGURATION_FILENAME);
            if (null != xmlLocalConfigFilename)
                this._localConfigurationFilename = xmlLocalConfigFilename.Value;

            // Seeds name and root so that Filename and RootDirectory can resolve before Reload
            // runs.
            Environment.Add("name", this.Name);
            Environment.Add("root", this.RootDirectory);
        }

        #endregion

        #region Controller Methods

        /// <summary>
        /// Import project-specific environment into another environment object.
        /// </summary>
        public void Import(IEnvironment environment)
        {
            // Order matters: config directories first, then project values with no prefix, then
            // the same values under each prefix.
            this.Config.Import(environment);
            this.Import(environment, String.Empty);
            this.Import(environment, CORE_PROJECT_PREFIX);
            this.Import(environment, TU_OR_CORE_PROJECT_PREFIX);
        }

        /// <summary>
        /// Returns whether or not the project has a specific type of path at its root level
        /// </summary>
        public bool IsRootedPath(string path, out string prefix)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Reload project configuration data from the XML file.
        /// </summary>
        public void Reload(ILog log)
        {
            // Clearing first makes Reload repeatable. Without it, Branches.Add would throw on
            // names already present.
            this.Branches.Clear();
            this.Environment.Clear();
            this.Config.Import(this.Environment);
            // Only basic values are imported here, because the cache directory is not known until
            // the project file has been parsed.
            this.ImportBasic(this.Environment, String.Empty);

            if (!Path.IsPathRooted(this.Filename))
            {
                throw new System.NotSupportedException(
                    String.Format("ProjectBase Filename has not been resolved ({0}).  Config load will fail.", this.Filename));
            }

            if (!File.Exists(this.Filename))
            {
                throw new ConfigurationException("Project XML does not exist.") { Filename = this.Filename };
            }
            XDocument xmlDoc = XDocument.Load(this.Filename, System.Xml.Linq.LoadOptions.SetBaseUri | System.Xml.Linq.LoadOptions.SetLineInfo);
            ParseProject(log, xmlDoc, false);
            
            // Rebuilt after parsing so that the cache directory and the prefixed variables are
            // included.
            this.Environment.Clear();
            this.Import(this.Environment);

            // If the project has a local file lets load that as well.
            if (File.Exists(this.LocalFilename))
            {
                // Any failure in the local file, whether malformed XML or a branch problem, is
                // wrapped with the local filename. Failures in the main project file propagate
                // unwrapped.
                try
                {
                    XDocument localXmlDoc = XDocument.Load(this.LocalFilename, System.Xml.Linq.LoadOptions.SetBaseUri | System.Xml.Linq.LoadOptions.SetLineInfo);
                    ParseProject(log, localXmlDoc, true);
                }
                catch (System.Exception ex)
                {
                    throw new ConfigurationException(
                        "There was a fatal exception loading a local.xml configuration file.", ex) { Filename = this.LocalFilename };
                }
            }
        }

        /// <summary>
        /// Save session local overrides to disk.
        /// </summary>
        /// <returns>True iff. success; false otherwise.</returns>
        public bool SaveLocal()
        {
            throw new System.NotImplementedException();
        }
        
        #endregion // Controller Methods

        #region Protected Methods
        /// <summary>
        /// Parse complete project XML file; project and local override files.
        /// </summary>
        /// <param name="local">Whether document is from a local override file.</param>
        protected void ParseProject(ILog log, XDocument xmlDoc, bool local)
        {
            // The cache directory can be set in three places, and the last one wins. Here the root
            // attribute, then for the project file the /project attribute, then each
            // Directories/CacheDirectory element.
            ParseProjectAttributes(xmlDoc, local);
            String rootElementName = (local ? XML_ELEM_LOCAL : XML_ELEM_PROJECT);

            // Only get the cache directory from the project level core branch. Everything else uses that.
            if (!local)
            {
                // Throws NullReferenceException if the project file's root element is not named
                // project.
                XElement xmlProject = xmlDoc.XPathSelectElement("/project");
                XAttribute xmlAttrCacheDirectory = xmlProject.Attribute(XML_ATTR_CACHE_DIRECTORY);
                if (null != xmlAttrCacheDirectory)
                    this.CacheDirectory = xmlAttrCacheDirectory.Value;
            }

            IEnumerable<XElement> xmlDirs = xmlDoc.XPathSelectElements(String.Format("{0}/Directories", rootElementName));
            foreach (XElement xmlDir in xmlDirs)
            {
                XElement xmlCacheDir = xmlDir.Element(XML_ELEM_CACHE_DIRECTORY);
                if (null != xmlCacheDir)
                    this.CacheDirectory = xmlCacheDir.Value;
            }

            IEnumerable<XElement> xmlBranches = xmlDoc.XPathSelectElements(String.Format("{0}/branches/branch", rootElementName));
            foreach (XElement xmlBranch in xmlBranches)
                ParseBranch(log, xmlBranch, local);

            this.SetupDefaultBranch(log, xmlDoc, local);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Rewrites every $( in the cache path to $(prefix, so a path such as $(root)/cache becomes
        /// $(core_root)/cache under the core_ prefix and refers to the prefixed root.
        /// </summary>
        internal void Import(IEnvironment environment, string prefix)
        {
            ImportBasic(environment, prefix);

            if (!String.IsNullOrEmpty(_cacheDirectory))
            {
                string cacheDirectory = _cacheDirectory.Replace("$(", string.Format("$({0}", prefix));
                environment.Add(string.Format("{0}cache", prefix), cacheDirectory);
            }
        }
        
        internal void ImportBasic(IEnvironment environment, string prefix)
        {
            // Project root directory can end in a $ so replacing those too
            var root = RootDirectory.Replace("$(", "$(" + prefix);
            environment.Add(prefix + "name", Name);
            environment.Add(prefix + "project", Name);
            environment.Add(prefix + "uiname", FriendlyName);
            environment.Add(prefix + "root", root);
        }

        /// <summary>
        /// Parse a Branch node.
        /// </summary>
        private void ParseBranch(ILog log, XElement xmlElem, bool local)
        {
            // Branch elements in the local file are ignored.
            if (!local)
            {
                IBranch branch = new BranchMinimal(log, this, xmlElem);
                // A duplicate branch name in the project file throws ArgumentException from
                // Dictionary.Add.
                this.Branches.Add(branch.Name, branch);
            }
        }
        
        private void ParseProjectAttributes(XDocument xmlDoc, bool local)
        {
            foreach (XAttribute xmlAttr in xmlDoc.Root.Attributes())
            {
                String name = xmlAttr.Name.LocalName;
                if (String.Equals(XML_ATTR_CACHE_DIRECTORY, name))
                    this.CacheDirectory = xmlAttr.Value.Trim();
            }
        }

        /// <summary>
        /// Sets up the type of the default branch.
        /// </summary>
        /// <param name="log">Application log.</param>
        /// <param name="xmlDoc">Xml document from the config file.</param>
        /// <param name="local">Whether or not this is the local type of default.</param>
        private void SetupDefaultBranch(ILog log, XDocument xmlDoc, bool local)
        {
            // The local file can only choose a default among branches already loaded. An unknown
            // name or a missing attribute leaves the earlier default in place.
            if (local)
            {
                XElement xmlBranchElem = xmlDoc.XPathSelectElement("local/branches");
                XAttribute xmlAttrDefault = xmlBranchElem?.Attributes().
                    FirstOrDefault(attr => String.Equals(XML_ATTR_BRANCH_DEFAULT, attr.Name.LocalName));
                if (null != xmlAttrDefault)
                {
                    string branchDefaultValue = xmlAttrDefault.Value.Trim();
                    if (this.Branches.ContainsKey(branchDefaultValue))
                    {
                        this.DefaultBranchName = branchDefaultValue;
                    }
                }
                else
                {
                    this.DefaultBranchName = this.DefaultBranchName ?? string.Empty;
                    LogXmlInfo.Warning(log, xmlDoc, "Default branch not set if config data.");
                }
            }
            else
            {
                XElement xmlBranchElem = xmlDoc.XPathSelectElement("project/branches");
                XAttribute xmlAttrDefault = xmlBranchElem?.Attributes().
                    FirstOrDefault(attr => String.Equals(XML_ATTR_BRANCH_DEFAULT, attr.Name.LocalName));
                if (null != xmlAttrDefault)
                {
                    string branchDefaultValue = xmlAttrDefault.Value.Trim();
                    // An unknown default name leaves DefaultBranchName unchanged, so after a first
                    // load it stays null and GetMinimalConfigProvider then throws.
                    if (this.Branches.ContainsKey(branchDefaultValue))
                    {
                        this.DefaultBranchName = branchDefaultValue;
                    }
                }
                else
                {
                    this.DefaultBranchName = string.Empty;
                    LogXmlInfo.Warning(log, xmlDoc, "Default branch not set if config data.");
                }
            }
        }
        #endregion // Private Methods
    }
}
