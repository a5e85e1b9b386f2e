/*
 * Loads a project's settings from XML into an object shared by core and content pack projects.
 * ParseProject runs once per file. The main file creates branches, directories, force flags, asset
 * prefix, tools emails and labels, and registers every target platform as a disabled default. The
 * local file only adjusts what the main file created, so the main file must be parsed first.
 * Directory values are stored raw and resolved through this project's Environment each time they
 * are read. Import copies names and raw directories into another environment under a key prefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Shared loading for core and content pack projects: directories, branches, labels, default
    /// platforms and environment import.
    /// </summary>
    internal abstract class ProjectBase : ConfigBaseWithPathCache, IProject
    {
        /// <summary>
        /// Prefixes put on imported keys and inside their "$(" references so layered projects do
        /// not overwrite each other.
        /// </summary>
        protected const string CoreProjectPrefix = "core_";
        protected const string TuOrCoreProjectPrefix = "tu_or_core_";
        /// <summary>
        /// Attribute on the branches element that names the default branch, read by
        /// SetupDefaultBranch for both files.
        /// </summary>
        private const string XmlAttrBranchDefault = "default";
        private const string XmlAttrName = "name";
        /// <summary>
        /// Read twice when the main file is parsed: once as a root attribute in
        /// ParseProjectAttributes and again through the /project XPath in ParseProject.
        /// </summary>
        private const string XmlAttrCacheDirectory = "cache";
        private const string XmlAttrHasLevels = "has_levels";
        private const string XmlAttrLabelType = "type";
        private const string XmlAttrLabelName = "name";
        private const string XmlElemProject = "project";
        private const string XmlElemLocal = "local";
        /// <summary>
        /// Child element names looked up inside each Directories element; any of them may be
        /// absent.
        /// </summary>
        private const string XmlElemAutomationDataDirectory = "AutomationDataDirectory";
        private const string XmlElemCacheDirectory = "CacheDirectory";
        private const string XmlElemVaultDirectory = "VaultDirectory";

        #region Member Data

        /// <summary>
        /// Raw text as written in the XML, possibly holding "$(" references; null until parsed.
        /// Import and CreatePathCache test these fields directly because the getters would throw on
        /// null.
        /// </summary>
        string _automationDataDirectory;
        string _cacheDirectory;
        string _vaultDirectory;
        #endregion // Member Data

        #region Properties

        /// <summary>
        /// Supplied by derived classes; Name feeds ToString, the warnings and the imported name and
        /// project keys, and RootDirectory feeds the imported root key.
        /// </summary>
        public abstract string Name { get; }
        public abstract string FriendlyName { get; }
        public abstract string RootDirectory { get; }
        public abstract string Filename { get; }

        public abstract void Import(IEnvironment environment);
        public abstract void Reload(ILog log);
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        protected ProjectBase(ILog log, IConfig config)
        {
            // Only empty collections and a fresh Environment are created here. ForceFlags,
            // AssetPrefix and ToolsEmailAddresses stay null until a main file is parsed.
            this.Config = config;
            this.Environment = new Implementation.Environment();
            this.Branches = new Dictionary<String, IBranch>();
            this.Labels = new Dictionary<Label, String>();
            this.DefaultPlatforms = new Dictionary<Platform.Platform, bool>();
            
        }
        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Each directory getter substitutes the environment and then makes the path absolute; a
        /// null stored value throws from Path.GetFullPath.
        /// </summary>
        public string AutomationDataDirectory
        {
            get
            {
                // Substitution happens on every read, so the result follows the current
                // Environment contents. Path.GetFullPath resolves any still-relative result
                // against the process's current directory.
                return Path.GetFullPath(this.Environment.Subst(this._automationDataDirectory));
            }
            // Only the parsing methods assign this; a later assignment replaces the earlier one,
            // which is how local Directories values override the main file.
            private set
            {
                this._automationDataDirectory = value;
            }
        }

        public string CacheDirectory
        {
            get
            {
                return Path.GetFullPath(this.Environment.Subst(this._cacheDirectory));
            }
            private set
            {
                this._cacheDirectory = value;
            }
        }

        public string VaultDirectory
        {
            get
            {
                return Path.GetFullPath(this.Environment.Subst(this._vaultDirectory));
            }
            private set
            {
                this._vaultDirectory = value;
            }
        }

        /// <summary>
        /// False unless a has_levels attribute on the root of either file says otherwise; the last
        /// file parsed wins.
        /// </summary>
        public bool HasLevels
        {
            get;
            private set;
        }

        /// <summary>
        /// Assigned only while parsing the main file, and then never null, because the element-less
        /// constructor is used as a fallback.
        /// </summary>
        public IForceFlags ForceFlags
        {
            get;
            private set;
        }

        public IAssetPrefix AssetPrefix
        {
            get;
            private set;
        }

        public IConfig Config
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilt on each main-file parse; empty, not null, when the file lists no addresses.
        /// </summary>
        public IEnumerable<MailAddress> ToolsEmailAddresses
        {
            get;
            private set;
        }

        /// <summary>
        /// Keyed by branch name; filled only from the main file, and local branch data must match
        /// one of these keys.
        /// </summary>
        public IDictionary<String, IBranch> Branches
        {
            get;
            private set;
        }

        public IDictionary<Label, String> Labels
        {
            get;
            private set;
        }

        /// <summary>
        /// Each platform used by a main-file target maps to whether it is enabled by default; local
        /// data can change values but never adds keys.
        /// </summary>
        public IDictionary<Platform.Platform, bool> DefaultPlatforms
        {
            get;
            private set;
        }

        public IEnvironment Environment
        {
            get;
            private set;
        }

        /// <summary>
        /// Publicly settable, so callers can pick a branch name that SetupDefaultBranch never
        /// checked.
        /// </summary>
        public String DefaultBranchName
        {
            get;
            set;
        }

        public IBranch DefaultBranch
        {
            get
            {
                IBranch branch;
                // Returns null for a null name, for a name not in Branches and, unless a branch is
                // keyed by "", for the empty name that SetupDefaultBranch sets when the attribute
                // is missing.
                return (this.DefaultBranchName != null && this.Branches.TryGetValue(this.DefaultBranchName, out branch)) ? branch : null;
            }
        }
        #endregion // Public Methods

        #region Object Overrides
        /// <summary>
        /// String-based representation of this object (useful for debugging, etc).
        /// </summary>
        public override String ToString()
        {
            return (String.Format("{0}: {1}", this.Name, this.FriendlyName));
        }
        #endregion // Object Overrides

        #region Internal Methods

        /// <summary>
        /// Rewrites "$(" in the root so references point at the prefixed keys, e.g. with prefix
        /// "core_", "$(root)\x" becomes "$(core_root)\x".
        /// </summary>
        internal void ImportBasic(IEnvironment environment, String prefix)
        {
            // Replace rewrites every "$(" occurrence; a root without references is copied
            // unchanged.
            String root = (this.RootDirectory.Replace("$(", String.Format("$({0}", prefix)));

            // Both the name and project keys receive Name, so prefix "core_" yields core_name and
            // core_project with the same value.
            environment.Add(String.Format("{0}name", prefix), this.Name);
            environment.Add(String.Format("{0}project", prefix), this.Name);
            environment.Add(String.Format("{0}uiname", prefix), this.FriendlyName);
            environment.Add(String.Format("{0}root", prefix), root);
        }

        internal void Import(IEnvironment environment, String prefix)
        {
            // The basic keys are added even when no directory was ever set.
            this.ImportBasic(environment, prefix);

            // Directories that were never set are not added, so their keys stay absent rather than
            // empty.
            if (!String.IsNullOrEmpty(this._automationDataDirectory))
            {
                // Uses the raw field, not the getter, so the other environment receives the text
                // with rewritten references rather than a path resolved against this project's
                // Environment.
                String automationDataDir =
                    (this._automationDataDirectory.Replace("$(", String.Format("$({0}", prefix)));
                environment.Add(String.Format("{0}automationdata", prefix), automationDataDir);
            }

            if (!String.IsNullOrEmpty(this._cacheDirectory))
            {
                string cacheDir =
                    (this._cacheDirectory.Replace("$(", String.Format("$({0}", prefix)));
                environment.Add(String.Format("{0}cache", prefix), cacheDir);
            }

            if (!String.IsNullOrEmpty(this._vaultDirectory))
            {
                string vaultDir =
                    (this._vaultDirectory.Replace("$(", String.Format("$({0}", prefix)));
                environment.Add(String.Format("{0}vault", prefix), vaultDir);
            }
        }

        /// <summary>
        /// The same routine reads the main file (local false, root "project") and the local
        /// overrides file (local true, root "local"); local data may only adjust branches that
        /// already exist.
        /// </summary>
        protected void ParseProject(ILog log, XDocument xmlDoc, bool local)
        {
            // Root attributes are read first for both files, so a later Directories/CacheDirectory
            // element can still override a root cache attribute.
            this.ParseProjectAttributes(xmlDoc, local);

            // Used as a relative XPath from the document node, so it only matches when the root
            // element has this name.
            String projectElemName = (local ? XmlElemLocal : XmlElemProject);

            // Main directory elements.
            if (!local)
            {
                // Assumes a root "project" element; a file with another root fails here with a
                // null reference.
                XElement xmlCacheElem = xmlDoc.XPathSelectElement("/project");
                // Repeats the root attribute read, but without Trim, so the untrimmed value
                // replaces the trimmed one set by ParseProjectAttributes.
                XAttribute xmlAttrCache = xmlCacheElem.Attribute(XmlAttrCacheDirectory);
                if (null != xmlAttrCache)
                    this.CacheDirectory = xmlAttrCache.Value;

                // Force Flags.
                XElement xmlFlagsElem = xmlDoc.XPathSelectElement("/project/ForceFlags");
                // The element-less constructor gives ForceFlags a value when the file has no
                // ForceFlags element.
                if (null != xmlFlagsElem)
                    this.ForceFlags = new ForceFlags(this, xmlFlagsElem);
                else
                    this.ForceFlags = new ForceFlags(this);

                // Asset Prefix.
                XElement xmlAssetPrefixElem = xmlDoc.XPathSelectElement("/project/AssetPrefix");
                // The element's text is passed as the prefix.
                if (null != xmlAssetPrefixElem)
                    this.AssetPrefix = new AssetPrefix(this, xmlAssetPrefixElem.Value);
                else
                    this.AssetPrefix = new AssetPrefix(this);

                // Tools Emails
                List<MailAddress> toolsEmailList = new List<MailAddress>();
                foreach (XElement xmlElem in
                    xmlDoc.XPathSelectElements("/project/ToolsEmailAddresses/EmailAddress"))
                {
                    // Address and DisplayName are both required; a missing one throws, and a
                    // malformed address throws from MailAddress.
                    String toolsEmailAddress = xmlElem.Element("Address").Value;
                    String toolsEmailDisplayName = xmlElem.Element("DisplayName").Value;
                    toolsEmailList.Add(new MailAddress(toolsEmailAddress, toolsEmailDisplayName));
                }
                // The list is copied to an array, so the property holds a fixed snapshot of this
                // parse.
                this.ToolsEmailAddresses = toolsEmailList.ToArray();
            }

            // Local Directories.
            foreach (XElement xmlElem in
                    xmlDoc.XPathSelectElements(String.Format("{0}/Directories", projectElemName)))
            {
                // Directories elements apply in document order: a later element, or the local
                // file, replaces earlier values, while a missing child keeps the previous value.
                XElement xmlAutomationDataElem = xmlElem.Element(XmlElemAutomationDataDirectory);
                if (null != xmlAutomationDataElem)
                    this.AutomationDataDirectory = (xmlAutomationDataElem.Value);
                
                XElement xmlCacheElem = xmlElem.Element(XmlElemCacheDirectory);
                if (null != xmlCacheElem)
                    this.CacheDirectory = (xmlCacheElem.Value);

                XElement xmlVaultElem = xmlElem.Element(XmlElemVaultDirectory);
                if (null != xmlVaultElem)
                    this.VaultDirectory = (xmlVaultElem.Value);
            }

            // Branches  (both local/cfg xml files).
            foreach (XElement xmlBranchElem in
                xmlDoc.XPathSelectElements(String.Format("{0}/branches/branch", projectElemName)))
            {
                // The main file constructs and adds each branch; the local file merges into an
                // existing branch by name.
                ParseBranch(log, xmlBranchElem, local);
            }

            // Default Platforms (as with branches, need to do local overrides here).
            foreach (XElement xmlDefaultPlatformElem in
                xmlDoc.XPathSelectElements(String.Format("{0}/DefaultPlatforms/DefaultPlatform", projectElemName)))
            {
                // DefaultPlatform entries in the main file have no effect. Local entries are
                // applied after the branch loop, so they override platforms that a local target
                // just enabled.
                if (local)
                    ParseDefaultPlatform(log, xmlDefaultPlatformElem);
            }

            // Labels.
            foreach (XElement xmlLabelElem in
                xmlDoc.XPathSelectElements(String.Format("{0}/labels/label", projectElemName)))
            {
                // Every label element is passed on; ParseLabel itself rejects local ones with a
                // warning.
                ParseLabel(log, xmlLabelElem, local);
            }

            // Runs last so the default name can be checked against the branches just parsed.
            SetupDefaultBranch(log, xmlDoc, local);
        }

        /// <summary>
        /// Only directories that were set are cached; the getters would throw on null.
        /// </summary>
        protected void CreatePathCache()
        {
            // Paths are resolved at the moment of the call, so this must run after parsing and
            // after the Environment holds the variables the directories reference.
            if (!String.IsNullOrEmpty(this._automationDataDirectory))
                this.AddPathToCache(this.AutomationDataDirectory);

            if (!String.IsNullOrEmpty(this._cacheDirectory))
                this.AddPathToCache(this.CacheDirectory);

            if (!String.IsNullOrEmpty(this._vaultDirectory))
                this.AddPathToCache(this.VaultDirectory);
        }

        #endregion // Internal Methods

        #region Private Methods

        private void ParseProjectAttributes(XDocument xmlDoc, bool local)
        {
            // Attributes on the root of either file are read, so a local root can also set cache
            // and has_levels; other attribute names are silently skipped.
            foreach (XAttribute attr in xmlDoc.Root.Attributes())
            {
                // Attribute names are matched on local name only; has_levels that is not "true" or
                // "false" throws from Boolean.Parse.
                if (String.Equals(XmlAttrCacheDirectory, attr.Name.LocalName))
                {
                    this.CacheDirectory = attr.Value.Trim();
                }
                else if (String.Equals(XmlAttrHasLevels, attr.Name.LocalName))
                {
                    this.HasLevels = Boolean.Parse(attr.Value);
                }
            }
        }

        /// <summary>
        /// An unknown default branch name leaves DefaultBranchName unchanged, while a missing
        /// attribute clears it; a missing branches element throws.
        /// </summary>
        private void SetupDefaultBranch(ILog log, XDocument xmlDoc, bool local)
        {
            if (local)
            {
                // A local file without a branches element gives null here and throws on the next
                // line.
                XElement xmlElem = xmlDoc.XPathSelectElement(String.Format("{0}/branches", XmlElemLocal));
                XAttribute xmlAttr = xmlElem.Attributes().FirstOrDefault(
                    attr => String.Equals(XmlAttrBranchDefault, attr.Name.LocalName));
                if (null != xmlAttr)
                {
                    string branchAttr = xmlAttr.Value.Trim();
                    // With branches main and dev, default="dev" selects dev, while default="dve"
                    // keeps whatever name was set before, so an unknown local value leaves the
                    // main file's default in place.
                    if (this.Branches.ContainsKey(branchAttr))
                        this.DefaultBranchName = branchAttr;
                }
                else
                {
                    // A local branches element without a default attribute clears the main file's
                    // choice, so DefaultBranch then returns null.
                    this.DefaultBranchName = String.Empty;
                    LogXmlInfo.Warning(log, xmlDoc, "Default branch not set if config data.");
                }
            }
            else
            {
                // Same lookup against the main file's root name; a missing branches element throws
                // here as well.
                XElement xmlElem = xmlDoc.XPathSelectElement(String.Format("{0}/branches", XmlElemProject));
                XAttribute xmlAttr = xmlElem.Attributes().Where(
                    attr => String.Equals(XmlAttrBranchDefault, attr.Name.LocalName)).FirstOrDefault();
                if (null != xmlAttr)
                {
                    string branchAttr = xmlAttr.Value.Trim();
                    if (this.Branches.ContainsKey(branchAttr))
                        this.DefaultBranchName = branchAttr;
                }
                else
                {
                    this.DefaultBranchName = String.Empty;
                    LogXmlInfo.Warning(log, xmlDoc, "Default branch not set if config data.");
                }
            }
        }

        /// <summary>
        /// Parse branch data from a single branch element.
        /// </summary>
        private void ParseBranch(ILog log, XElement xmlElem, bool local)
        {
            // Local branches must already exist from the main file; unknown names only log a
            // warning.
            if (local)
            {
                // Local branches must already exist from our non-local configuration file.
                XAttribute xmlAttr =
                    xmlElem.Attributes().FirstOrDefault(attr => String.Equals(XmlAttrName, attr.Name.LocalName));
                if (null != xmlAttr)
                {
                    String branchName = xmlAttr.Value.Trim();
                    if (this.Branches.ContainsKey(branchName))
                    {
                        IBranch branch = this.Branches[branchName];
                        // Targets are checked after ParseLocal so that targets enabled by the
                        // local data are counted.
                        branch.ParseLocal(log, xmlElem);

                        // Local
                        // Set Platforms enabled if any of their targets are defined locally,
                        // otherwise they will not exist in DefaultPlatformsDictionary.
                        foreach (ITarget target in branch.Targets.Values)
                        {
                            // Enabled platforms are only ever set to true here; a later local
                            // DefaultPlatform element is the only way to turn one back off.
                            if (target.Enabled)
                            {
                                // A branch enabling a target locally also enables its platform as
                                // a default.
                                this.DefaultPlatforms[target.Platform] = true;
                            }
                        }
                    }
                    else
                    {
                        log.Warning("Local branch '{0}' does not exist in core configuration.", branchName);
                    }
                }
                else
                {
                    LogXmlInfo.Error(log, xmlElem, "Local branch does not have a name assigned.");
                }
            }
            else
            {
                // Non-Local
                IBranch branch = new Branch(log, this, xmlElem);
                // Dictionary.Add throws on a duplicate branch name, so two main-file branches
                // cannot share a name.
                this.Branches.Add(branch.Name, branch);

                foreach (ITarget target in branch.Targets.Values)
                {
                    // Every platform named by a target starts disabled; only local data can enable
                    // it.
                    if (!this.DefaultPlatforms.ContainsKey(target.Platform))
                    {
                        this.DefaultPlatforms.Add(target.Platform, false);
                    }
                }
            }
        }

        private void ParseDefaultPlatform(ILog log, XElement xmlElem)
        {
            // The platform is read from a child element; a missing or empty one only logs a
            // warning.
            XElement xmlPlatformElem = xmlElem.Element("Platform");
            String platformString = (null != xmlPlatformElem ? xmlPlatformElem.Value : String.Empty);

            if (String.IsNullOrEmpty(platformString))
            {
                LogXmlInfo.Warning(log, xmlElem, "Default target has no platform attribute.");
            }
            else
            {
                Platform.Platform platform = LORVIVIO.Platform.PlatformUtils.PlatformFromString(platformString);

                // The assert fires only in debug builds; release builds fall through to the
                // warning, so a platform that no main-file target uses cannot be added locally.
                Debug.Assert(this.DefaultPlatforms.ContainsKey(platform),
                    String.Format("Project '{0}' does not define Platform '{1}'.", this.Name, platformString));
                if (!this.DefaultPlatforms.ContainsKey(platform))
                {
                    log.Warning("Project '{0}' does not define Platform {1}.", this.Name, platformString);
                }
                else
                {
                    XElement xmlEnabledElem = xmlElem.Element("Enabled");
                    // A missing Enabled element disables the platform; a non-boolean value throws.
                    bool enabled = (null != xmlEnabledElem && Boolean.Parse(xmlEnabledElem.Value));

                    // Overwrites any value set by ParseBranch, including true from a locally
                    // enabled target.
                    this.DefaultPlatforms[platform] = enabled;
                }
            }
        }

        private void ParseLabel(ILog log, XElement xmlElem, bool local)
        {
            Debug.Assert(!local, "Label definitions are not supported in local XML data.");
            if (local)
            {
                LogXmlInfo.Warning(log, xmlElem, "Label definitions are not supported in local XML data.");
            }
            else
            {
                // Defaults to empty, so a label without a name attribute is stored with an empty
                // value, and one without a type maps through the empty string.
                String labelKey = String.Empty;
                String labelTypeString = String.Empty;
                foreach (XAttribute xmlAttr in xmlElem.Attributes())
                {
                    if (String.Equals(XmlAttrName, xmlAttr.Name.LocalName))
                    {
                        labelKey = xmlAttr.Value.Trim();
                    }
                    else if (String.Equals(XmlAttrLabelType, xmlAttr.Name.LocalName))
                    {
                        labelTypeString = xmlAttr.Value.Trim();
                    }
                    else
                    {
                        LogXmlInfo.Debug(log, xmlElem, "Unknown label attribute: '{0}'.", xmlAttr.Name.LocalName);
                    }
                }

                // Unknown types map to Label.None and are skipped; the first definition of a type
                // wins.
                Label labelEnum = LabelUtil.LabelFromConfigurationString(labelTypeString);
                // With two labels of the same type, the first is stored and the second takes the
                // else branch, where it is logged as a duplicate.
                if (!this.Labels.ContainsKey(labelEnum) && Label.None != labelEnum)
                {
                    this.Labels.Add(labelEnum, labelKey);
                }
                else
                {
                    // The duplicate check is repeated to choose the message, since both rejected
                    // cases land in this branch.
                    if (this.Labels.ContainsKey(labelEnum))
                        LogXmlInfo.Debug(log, xmlElem, "Duplicate label key found: '{0}'.  Ignoring.", labelKey);
                    else
                        LogXmlInfo.Debug(log, xmlElem, "Unknown label key: '{0}'.  Ignoring.", labelKey);
                }
            }
        }
        #endregion // Private Methods
    }
}
