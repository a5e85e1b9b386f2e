/*
 * Builds one branch of a project's configuration from an XML element, reading a branch name, a set
 * of directory strings, a lock flag, per-platform targets, Ragebuilder conversion tools and a
 * content filename. Directory strings are stored raw, with their $(...) variable references
 * intact, and each public path property expands them through the branch's Environment on every
 * read. Because of this, the constructor's order matters: parse first, then import the branch's
 * variables into Environment, then build the path cache from the expanded paths. Import writes the
 * branch's values into an environment under three name sets: unprefixed, core_ (from the core
 * project's same-named branch for DLC projects, otherwise from this branch) and tu_or_core_ (from
 * an enabled title-update branch when one exists). ParseLocal later applies per-user enabled flags
 * to targets that were already parsed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Diagnostics;
using System.Linq;

using XE = System.Xml.Linq.Extensions;

using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Branch class.
    /// </summary>
    [DebuggerDisplay("Branch: {Name} (Project: {Project.Name})")]
    internal class Branch : ConfigBaseWithPathCache, IBranch, ICanImportEnvironment, IHasEnvironment
    {
        #region Constants
        /// <summary>
        /// Values of a target element's "type" attribute; ParseBranchTarget creates a Target for
        /// the first and a SparseTarget for the second.
        /// </summary>
        private const String XmlAttrTargetTypeNormal = "Target";
        private const String XmlAttrTargetTypeSparse = "SparseTarget";
        /// <summary>
        /// Element names are matched exactly against the local names of the branch element's
        /// children and of the children of its Directories element.
        /// </summary>
        private const String XmlElemName = "Name";
        private const String XmlElemDirectories = "Directories";
        private const String XmlElemAnimationDirectory = "AnimationDirectory";
        private const String XmlElemArtDirectory = "ArtDirectory";
        private const String XmlElemAssetsDirectory = "AssetsDirectory";
        private const String XmlElemAudioDirectory = "AudioDirectory";
        private const String XmlElemAutomationArtefactsDirectory = "AutomationArtefactDirectory";
        private const String XmlElemBuildDirectory = "BuildDirectory";
        private const String XmlElemCodeDirectory = "CodeDirectory";
        private const String XmlElemCommonDirectory = "CommonDirectory";
        private const String XmlElemExportDirectory = "ExportDirectory";
        private const String XmlElemFragmentTuneDirectory = "FragmentTuneDirectory";
        private const String XmlElemMetadataDirectory = "MetadataDirectory";
        private const String XmlElemMetadataDefinitionsDirectory = "MetadataDefinitionsDirectory";
        private const String XmlElemPreviewDirectory = "PreviewDirectory";
        private const String XmlElemProcessedDirectory = "ProcessedDirectory";
        private const String XmlElemRageSourceDirectory = "RageSourceDirectory";
        private const String XmlElemResourceDirectory = "ResourceDirectory";
        private const String XmlElemResourceIndependentDirectory = "ResourceIndependentDirectory";
        private const String XmlElemResourcePlatformDirectory = "ResourcePlatformDirectory";
        private const String XmlElemScriptDirectory = "ScriptDirectory";
        private const String XmlElemShadersDirectory = "ShadersDirectory";
        private const String XmlElemSourceDirectory = "SourceDirectory";
        private const String XmlElemTextDirectory = "TextDirectory";
        private const String XmlElemUiDirectory = "UiDirectory";
        private const String XmlElemVaultAssetsDirectory = "VaultAssetsDirectory";
        /// <summary>
        /// XPaths are relative to the branch element. ParseBranch reads the old Targets/Target form
        /// before Targets/Item, so on a duplicate platform the old-form definition is the one kept.
        /// </summary>
        private const String XPathTargets = "Targets/Item";
        private const String XPathTargetsOld = "Targets/Target";
        /// <summary>
        /// Only the first CommonArgs match is read; every Ragebuilder match becomes a conversion
        /// tool.
        /// </summary>
        private const String XPathCommonArgs = "Rage/Ragebuilders/CommonArgs";
        private const String XPathRagebuilder = "Rage/Ragebuilders/Ragebuilder";

        /// <summary>
        /// Branch environment variable name prefix applied when importing core branches.
        /// </summary>
        private const String CoreBranchEnvironmentPrefix = "core_";

        /// <summary>
        /// Branch environment variable name prefix applied when importing TU or core branches.
        /// </summary>
        private const String TuOrCoreBranchEnvironmentPrefix = "tu_or_core_";
        #endregion // Constants

        #region Private Member Data

        /// <summary>
        /// Set only from the Name element; it stays null if that element is missing, and Import
        /// then adds no "branch" variable.
        /// </summary>
        private String _name;
        /// <summary>
        /// Directory fields hold strings exactly as read from XML. The public getters expand them
        /// on every read, and private Import republishes them, with rewritten references, as
        /// environment variables.
        /// </summary>
        private string _assetsDirectory;
        private string _automationArtefactsDirectory;
        /// <summary>
        /// Filled from the trimmed text of the lowercase "content" element; no environment variable
        /// or path-cache entry is made for it.
        /// </summary>
        private string _contentFilename;
        private string _exportDirectory;
        private string _sourceDirectory;
        private string _processedDirectory;
        private string _metadataDirectory;
        private string _metadataDefinitionsDirectory;
        private string _audioDirectory;
        private string _buildDirectory;
        private string _commonDirectory;
        private string _shadersDirectory;
        private string _codeDirectory;
        private string _rageCodeDirectory;
        private string _animationDirectory;
        private string _artDirectory;
        private string _resourceDirectory;
        private string _independentResourceDirectory;
        private string _platformResourceDirectory;
        private string _previewDirectory;
        private string _scriptDirectory;
        private string _fragmentTuneDirectory;
        private string _textDirectory;
        private string _uiDirectory;
        private string _vaultAssetsPath;
        #endregion // Private Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor, from log object and XmlElement.
        /// </summary>
        internal Branch(ILog log, IProject project, XElement xmlElem)
        {
            // Project is assigned first because the Environment is built from it, and ParseBranch
            // and both Import paths read it.
            this.Project = project;
            this.Environment = new Implementation.Environment(this.Project);
            // Both dictionaries are created before parsing because ParseBranchTarget and
            // ParseConversionTool add entries to them while ParseBranch runs.
            this.Targets = new Dictionary<Platform.Platform, ITarget>();
            this.PlatformConversionTools = new Dictionary<Platform.Platform, IPlatformConversionTool>();

            // Passing false makes this the full parse: targets are created rather than only having
            // their enabled flag toggled, and conversion tools are accepted.
            this.ParseBranch(log, xmlElem, false);

            // Runs after parsing so the name and all raw directory strings exist. It adds the
            // project's variables, then the unprefixed branch set, then the core_ and tu_or_core_
            // sets.
            this.Import(this.Environment);
            // Must come after Import, since each getter used by CreatePathCache expands its raw
            // string through Environment, which only now holds the branch variables.
            this.CreatePathCache();
        }
        #endregion // Constructor(s)

        #region IProjectElement Interface Implementation
        public IProject Project { get; private set; }
        #endregion // IProjectElement Interface Implementation

        #region IBranch Interface Implementation

        /// <summary>
        /// Name of this branch.
        /// </summary>
        public String Name 
        { 
            // Backed by _name so the private Import can test and publish the raw value directly.
            get { return _name; }
            private set { _name = value; }
        }

        /// <summary>
        /// Whether the contents of the branch are locked and shouldn't be edited,
        /// e.g. for code-release, content-releases, etc.
        /// </summary>
        public bool Locked { get; private set; }

        /// <summary>
        /// Owned by this branch and created from its project; every path getter expands through it,
        /// so variables added to it later change what those getters return.
        /// </summary>
        public IEnvironment Environment { get; private set; }

        /// <summary>
        /// Art directory.
        /// </summary>
        public String Art
        {
            // The stored string is expanded on every read, then made absolute. A relative result
            // is resolved against the process's current directory, so the value can differ between
            // reads if that directory changes.
            get { return Path.GetFullPath(Environment.Subst(_artDirectory)); }
            private set { _artDirectory = value; }
        }

        /// <summary>
        /// Animation directory.
        /// </summary>
        public String Anim
        {
            get { return Path.GetFullPath(Environment.Subst(_animationDirectory)); }
            private set { _animationDirectory = value; }
        
        }

        /// <summary>
        /// Assets directory.
        /// </summary>
        public String Assets
        {
            get { return Path.GetFullPath(Environment.Subst(_assetsDirectory)); }
            private set { _assetsDirectory = value; }
        }

        /// <summary>
        /// AutomationArtefacts directory.
        /// </summary>
        public String AutomationArtefacts
        {
            get { return Path.GetFullPath(Environment.Subst(_automationArtefactsDirectory)); }
            private set { _automationArtefactsDirectory = value; }
        }

        /// <summary>
        /// Content filename.
        /// </summary>
        public String Content
        {
            // Resolved the same way as the directories, but it is neither exported as a variable
            // nor added to the path cache.
            get { return Path.GetFullPath(Environment.Subst(_contentFilename)); }
            private set { _contentFilename = value; }
        }

        /// <summary>
        /// Export directory.
        /// </summary>
        public String Export
        {
            get { return Path.GetFullPath(Environment.Subst(_exportDirectory)); }
            private set { _exportDirectory = value; }
        }

        /// <summary>
        /// Source directory.
        /// </summary>
        public String Source
        {
            get { return Path.GetFullPath(Environment.Subst(_sourceDirectory)); }
            private set { _sourceDirectory = value; }
        }

        /// <summary>
        /// Processed directory.
        /// </summary>
        public String Processed
        {
            get { return Path.GetFullPath(Environment.Subst(_processedDirectory)); }
            private set { _processedDirectory = value; }
        }

        /// <summary>
        /// Image metadata directory.
        /// </summary>
        public String Metadata
        {
            get { return Path.GetFullPath(Environment.Subst(_metadataDirectory)); }
            private set { _metadataDirectory = value; }
        }

        /// <summary>
        /// Image metadata definitions directory.
        /// </summary>
        public String Definitions
        {
            get { return Path.GetFullPath(Environment.Subst(_metadataDefinitionsDirectory)); }
            private set { _metadataDefinitionsDirectory = value; }
        }

        /// <summary>
        /// Assets sfx directory path.
        /// </summary>
        public String Audio
        {
            get { return Path.GetFullPath(Environment.Subst(_audioDirectory)); }
            private set { _audioDirectory = value; }
        }

        /// <summary>
        /// Build directory path.
        /// </summary>
        public String Build
        {
            get { return Path.GetFullPath(Environment.Subst(_buildDirectory)); }
            private set { _buildDirectory = value; }
        }
        
        /// <summary>
        /// Common directory path.
        /// </summary>
        public String Common
        {
            get { return Path.GetFullPath(Environment.Subst(_commonDirectory)); }
            private set { _commonDirectory = value; }
        }

        /// <summary>
        /// Shaders directory path.
        /// </summary>
        public String Shaders
        {
            get { return Path.GetFullPath(Environment.Subst(_shadersDirectory)); }
            private set { _shadersDirectory = value; }
        }

        /// <summary>
        /// Code directory path.
        /// </summary>
        public String Code
        {
            get { return Path.GetFullPath(Environment.Subst(_codeDirectory)); }
            private set { _codeDirectory = value; }
        }

        /// <summary>
        /// Rage-code directory path.
        /// </summary>
        public String RageCode
        {
            get { return Path.GetFullPath(Environment.Subst(_rageCodeDirectory)); }
            private set { _rageCodeDirectory = value; }
        }

        /// <summary>
        /// Resource directory path.
        /// </summary>
        public String Resource
        {
            get { return Path.GetFullPath(Environment.Subst(_resourceDirectory)); }
            private set { _resourceDirectory = value; }
        }

        /// <summary>
        /// Independent resource directory path.
        /// </summary>
        public String IndependentResource
        {
            get { return Path.GetFullPath(Environment.Subst(_independentResourceDirectory)); }
            private set { _independentResourceDirectory = value; }
        }

        /// <summary>
        /// Platform resource directory path.
        /// </summary>
        public String PlatformResource
        {
            get { return Path.GetFullPath(Environment.Subst(_platformResourceDirectory)); }
            private set { _platformResourceDirectory = value; }
        }

        /// <summary>
        /// Location of the preview directory.
        /// </summary>
        public String Preview
        {
            get { return Path.GetFullPath(Environment.Subst(_previewDirectory)); }
            private set { _previewDirectory = value; }
        }

        /// <summary>
        /// Script directory path.
        /// </summary>
        public String Script
        {
            get { return Path.GetFullPath(Environment.Subst(_scriptDirectory)); }
            private set { _scriptDirectory = value; }
        }

        /// <summary>
        /// Fragment tune directory path.
        /// </summary>
        public String FragmentTune
        {
            get { return Path.GetFullPath(Environment.Subst(_fragmentTuneDirectory)); }
            private set { _fragmentTuneDirectory = value; }
        }

        /// <summary>
        /// Text directory path.
        /// </summary>
        public String Text
        {
            get { return Path.GetFullPath(Environment.Subst(_textDirectory)); }
            private set { _textDirectory = value; }
        }

        /// <summary>
        /// User Interface directory path.
        /// </summary>
        public String UI
        {
            get { return Path.GetFullPath(Environment.Subst(_uiDirectory)); }
            private set { _uiDirectory = value; }
        }

        /// <summary>
        /// Location of the vault assets directory.
        /// </summary>
        public String VaultAssetsPath
        {
            // Unlike the other path properties, this result is only variable-expanded and is not
            // passed through Path.GetFullPath, so a relative value stays relative.
            get { return Environment.Subst(_vaultAssetsPath); }
            private set { _vaultAssetsPath = value; }
        }

        /// <summary>
        /// Holds at most one target per platform. When a platform is defined twice, the first
        /// definition parsed is kept and the second is only logged as CFG0013.
        /// </summary>
        public IDictionary<Platform.Platform, ITarget> Targets { get; private set; }

        /// <summary>
        /// Holds at most one conversion tool per platform. A second tool for the same platform
        /// throws a ConfigurationException instead of being skipped.
        /// </summary>
        public IDictionary<Platform.Platform, IPlatformConversionTool> PlatformConversionTools { get; private set; }

        /// <summary>
        /// Label used by latest build.
        /// </summary>
        public Label BuildLabel { get; private set; }

        /// <summary>
        /// Common arguments to Ragebuilder instances.
        /// </summary>
        public String RageBuilderCommonArgs { get; private set; }

        /// <summary>
        /// Tests whether filename lies at or under the directory prefix, using full paths and a
        /// case-insensitive ordinal comparison. Example: prefix "x:\proj\art" becomes
        /// "x:\proj\art\", so "x:\proj\art\a.tif" matches but "x:\proj\artwork\a.tif" does not. The
        /// length check runs on the raw strings before they are made absolute.
        /// </summary>
        public bool IsRootedPath(string prefix, string filename)
        {
            // If any filename is shorter than the prefix we definitely return false.
            if (prefix.Length > filename.Length)
                return false;

            // If the prefix doesn't end with a directory separator we need to add one
            // else we'd also match sibling directories whose names start with the prefix.
            if (prefix.Length != filename.Length)
            {
                // prefix must be non-empty here, because Last() throws on an empty sequence. When
                // the lengths are equal no separator is added, so a path exactly equal to the
                // prefix still matches.
                char c = prefix.Last();
                if ((c != Path.DirectorySeparatorChar) && (c != Path.AltDirectorySeparatorChar))
                    prefix += Path.DirectorySeparatorChar;
            }

            // Both strings are normalised the same way so that relative segments and mixed
            // separators compare equally.
            string prefixFull = Path.GetFullPath(prefix);
            string fullFilename = Path.GetFullPath(filename);
            // OrdinalIgnoreCase makes "X:\Proj" and "x:\proj" compare equal; other
            // culture-specific folding does not apply.
            return fullFilename.StartsWith(prefixFull, StringComparison.OrdinalIgnoreCase);
        }
        #endregion // IBranch Interface Implementation

        #region ICanImportEnvironment Interface Implementation

        /// <summary>
        /// Import environment from LORVIVIO.Base.Config.Environment.
        /// </summary>
        /// <param name="environment"></param>
        /// <remarks>
        /// Local settings are not persisted and need parsing every time the application
        /// starts.  This knowledge prevents us from caching the path data.
        /// </remarks>
        public void Import(IEnvironment environment)
        {
            // Project-level variables go in first. This is skipped when Project is null.
            this.Project?.Import(environment);
            // An empty prefix leaves names such as "art" and "assets" unchanged, and Replace
            // leaves every $( reference in the stored strings as it is.
            this.Import(environment, String.Empty);

            // The core_ set must be imported before the tu_or_core_ set. Both depend on the
            // project's type, so they are only added when a project exists.
            if (this.Project != null && this.Project != null)
            {
                // Import current branch into the environment
                ImportCoreBranch(environment, CoreBranchEnvironmentPrefix);

                // Import the TU/CORE global variable
                ImportTuOrCoreBranch(environment);
            }
        }
        
        /// <summary>
        /// Import environment from XmlElement.
        /// </summary>
        /// <param name="xmlElem"></param>
        public void ParseLocal(ILog log, XElement xmlElem)
        {
            // Parse local settings
            foreach (XElement xmlLocalTargetElem in xmlElem.XPathSelectElements("targets/target"))
            {
                // Local data uses the lowercase path targets/target, and XPath matching is
                // case-sensitive. With local set to true, only the enabled flag of already-parsed
                // targets changes.
                ParseBranchTarget(log, xmlLocalTargetElem, true);
            }
        }
        #endregion // ICanImportEnvironment Interface Implementation

        #region Object Overridden Methods
        /// <summary>
        /// Produces the same text as the DebuggerDisplay attribute on the class.
        /// </summary>
        public override string ToString()
        {
            return "Branch: " + Name + " (Project: " + Project.Name + ")";
        }
        #endregion // Object Overridden Methods

        #region Private Functions

        /// <summary>
        /// Publishes a branch's values under prefix. A DLC project uses the branch of the same name
        /// in its core project; any other project republishes its own values.
        /// </summary>
        private void ImportCoreBranch(IEnvironment environment, String prefix)
        {
            // Only DLC projects have a separate core project to read from.
            if (this.Project is IProjectDLC)
            {
                IProjectDLC dlc = ((IProjectDLC)this.Project);
                // CoreProject must be a ProjectCore instance; otherwise a NotSupportedException is
                // thrown after Debug.Fail stops debug builds.
                if (dlc.CoreProject is ProjectCore)
                {
                    // The core project must define a branch with exactly this name. Otherwise a
                    // ConfigurationException naming this project's file is thrown, with no
                    // fallback to this branch's own values.
                    if (!dlc.CoreProject.Branches.ContainsKey(this.Name))
                    {
                        Debug.Fail(String.Format("Core-project doesn't contain core-branch: {0}.",
                            this.Name));
                        throw (new ConfigurationException(String.Format("Core-project doesn't contain core-branch: {0}.",
                            this.Name)) { Filename = Project.Filename });
                    }

                    // The cast to Branch gives access to the private Import(environment, prefix).
                    // The core branch's strings are written into this branch's environment, so
                    // "core_art" here refers to the core project's art directory.
                    Branch coreBranch = (Branch)dlc.CoreProject.Branches[this.Name];
                    coreBranch.Import(environment, prefix);
                }
                else
                {
                    Debug.Fail("DLC Core Project is not correctly set.");
                    throw (new System.NotSupportedException("DLC Core Project is not correctly set."));
                }
            }
            else
            {
                // For a non-DLC project, "core_art" holds this branch's own art string with its
                // references pointing at core_ names.
                this.Import(environment, prefix);
            }
        }

        /// <summary>
        /// Import the correct current branch; this needs handling different for DLC and non-DLC data pack types.
        /// </summary>
        /// <param name="environment"></param>
        private void ImportTuOrCoreBranch(IEnvironment environment)
        {
            // Chooses which branch's values become the tu_or_core_ set. The project's own branch
            // is used when it is a title update or not DLC; otherwise the first enabled
            // title-update project in the chain is used, falling back to the core branch.
            if (this.Project is IProjectDLC)
            {
                IProjectDLC currentProject = ((IProjectDLC)this.Project);
                // A DLC project that is itself a title update supplies its own values, and the
                // chain is not walked.
                if (currentProject.ProjectSummary.ContentPackType == ContentPackType.DataPackTitleUpdate)
                {
                    Import(environment, TuOrCoreBranchEnvironmentPrefix);
                }
                else
                {
                    // Projects yielded by WalkProjectChain(false) are checked in order. Only DLC
                    // projects of type DataPackTitleUpdate can end the search.
                    foreach (IProject project in currentProject.WalkProjectChain(false))
                    {
                        if (project is IProjectDLC)
                        {
                            IProjectDLC tuProject = ((IProjectDLC)project);
                            if (tuProject.ProjectSummary.ContentPackType == ContentPackType.DataPackTitleUpdate)
                            {
                                // Check if this title update is enabled.
                                if (!tuProject.ProjectSummary.ContentPackFlags.HasFlag(ContentPackFlags.TitleUpdateEnabled))
                                    continue;

                                // Once an enabled title update is found, it must define a branch
                                // of the same name. If the lookup fails, or yields null, a
                                // NotSupportedException is thrown rather than the search
                                // continuing.
                                if (tuProject.Branches.ContainsKey(this.Name))
                                {
                                    Branch tuBranch = (Branch)tuProject.Branches[this.Name];
                                    if (tuBranch != null)
                                    {
                                        // The return stops the walk, so only the first enabled
                                        // title update in the chain contributes variables.
                                        tuBranch.Import(environment, TuOrCoreBranchEnvironmentPrefix);
                                        return;
                                    }

                                    Debug.Fail("DLC Core Project is not correctly set - Title Update do not exist for this branch.");
                                    throw (new System.NotSupportedException("DLC Core Project is not correctly set - Title Update do not exist for this branch."));
                                }

                                Debug.Fail("DLC Core Project is not correctly set - Title Update do not exist for this branch.");
                                throw (new System.NotSupportedException("DLC Core Project is not correctly set - Title Update do not exist for this branch."));
                            }
                        }
                    }

                    // When no enabled title update is found, the tu_or_core_ set comes from the
                    // same source as the core_ set, so the two hold matching values with different
                    // prefixes.
                    ImportCoreBranch(environment, TuOrCoreBranchEnvironmentPrefix);
                }
            }
            else
            {
                // A non-DLC project supplies its own branch values for tu_or_core_, matching what
                // ImportCoreBranch gives core_.
                Import(environment, TuOrCoreBranchEnvironmentPrefix);
            }
        }

        /// <summary>
        /// Adds the expanded absolute path of each configured directory to the cache kept by the
        /// base class. The raw field is tested first, so getters are only called for directories
        /// that were actually set in XML.
        /// </summary>
        private void CreatePathCache()
        {
            if (!String.IsNullOrEmpty(_animationDirectory))
                this.AddPathToCache(this.Anim);
            if (!String.IsNullOrEmpty(_artDirectory))
                this.AddPathToCache(this.Art);
            if (!String.IsNullOrEmpty(_assetsDirectory))
                this.AddPathToCache(this.Assets);
            if (!String.IsNullOrEmpty(_automationArtefactsDirectory))
                this.AddPathToCache(this.AutomationArtefacts);
            if (!String.IsNullOrEmpty(_audioDirectory))
                this.AddPathToCache(this.Audio);
            if (!String.IsNullOrEmpty(_buildDirectory))
                this.AddPathToCache(this.Build);
            if (!String.IsNullOrEmpty(_codeDirectory))
                this.AddPathToCache(this.Code);
            if (!String.IsNullOrEmpty(_commonDirectory))
                this.AddPathToCache(this.Common);
            if (!String.IsNullOrEmpty(_exportDirectory))
                this.AddPathToCache(this.Export);
            if (!String.IsNullOrEmpty(_fragmentTuneDirectory))
                this.AddPathToCache(this.FragmentTune);
            if (!String.IsNullOrEmpty(_metadataDirectory))
                this.AddPathToCache(this.Metadata);
            if (!String.IsNullOrEmpty(_metadataDefinitionsDirectory))
                this.AddPathToCache(this.Definitions);
            if (!String.IsNullOrEmpty(_previewDirectory))
                this.AddPathToCache(this.Preview);
            if (!String.IsNullOrEmpty(_processedDirectory))
                this.AddPathToCache(this.Processed);
            if (!String.IsNullOrEmpty(_rageCodeDirectory))
                this.AddPathToCache(this.RageCode);
            if (!String.IsNullOrEmpty(_resourceDirectory))
                this.AddPathToCache(this.Resource);
            if (!String.IsNullOrEmpty(_independentResourceDirectory))
                this.AddPathToCache(this.IndependentResource);
            if (!String.IsNullOrEmpty(_platformResourceDirectory))
                this.AddPathToCache(this.PlatformResource);
            if (!String.IsNullOrEmpty(_scriptDirectory))
                this.AddPathToCache(this.Script);
            if (!String.IsNullOrEmpty(_shadersDirectory))
                this.AddPathToCache(this.Shaders);
            if (!String.IsNullOrEmpty(_sourceDirectory))
                this.AddPathToCache(this.Source);
            if (!String.IsNullOrEmpty(_textDirectory))
                this.AddPathToCache(this.Text);
            if (!String.IsNullOrEmpty(_uiDirectory))
                this.AddPathToCache(this.UI);
            // This entry is added as returned by VaultAssetsPath, so it is expanded but not made
            // absolute like the others.
            if (!String.IsNullOrEmpty(_vaultAssetsPath))
                this.AddPathToCache(this.VaultAssetsPath);
        }

        /// <summary>
        /// Parse <[global|project|branch]Item> data.
        /// </summary>
        /// <param name="xmlElem"></param>
        private void ParseBranch(ILog log, XElement xmlElem, bool local)
        {
            // Name
            XElement xmlNameElem = xmlElem.Element(XmlElemName);
            // Only the element's presence is checked, so an empty Name element gives an empty
            // name. Import then adds no "branch" variable, because it skips empty strings.
            if (null != xmlNameElem)
            {
                _name = xmlNameElem.Value;
            }
            else
            {
                // A missing name is logged as CFG0002 and parsing continues with the name still
                // null.
                log.MessageCode(ConfigurationMessageCodes.CFG0002,
                    String.Format("Missing Name element for branch ({0} {1}).", 
                        this.Project.Name, this.Name));
            }

            // Directories
            ParseDirectories(log, xmlElem, local);

            // Environment
            Environment.Push();
            // Import runs between Push and Pop so that the targets, conversion tools and content
            // parsed below can use the branch's variables. The constructor imports again after
            // parsing has finished.
            Import(Environment);

            // Locked flag.
            XElement xmlLockedElem = xmlElem.Element("Locked");
            // Locked is only changed when the element has a "value" attribute. A missing element,
            // a missing attribute or unparsable text leaves it false.
            if (null != xmlLockedElem && null != xmlLockedElem.Attribute("value"))
            {
                XAttribute xmlLockedAttr = xmlLockedElem.Attribute("value");
                bool locked = false;
                // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                // whitespace; any other text sets Locked to false.
                if (null != xmlLockedElem.Value && bool.TryParse(xmlLockedAttr.Value, out locked))
                    this.Locked = locked;
                else
                    this.Locked = false;
            }

            // Targets
            foreach (XElement xmlTargetElem in xmlElem.XPathSelectElements(XPathTargetsOld))
            {
                // Old-form targets are parsed first, so on a platform clash they take precedence
                // over Targets/Item entries.
                ParseBranchTarget(log, xmlTargetElem, local);
            }
            // Targets/Item entries whose platform already exists are only logged as CFG0013.
            foreach (XElement xmlTargetElem in xmlElem.XPathSelectElements(XPathTargets))
            {
                ParseBranchTarget(log, xmlTargetElem, local);
            }

            // RageBuilderCommonArgs
            XElement xmlRageBuilderCommonArgs = xmlElem.XPathSelectElement(XPathCommonArgs);
            // RageBuilderCommonArgs stays null when the element is absent.
            if (null != xmlRageBuilderCommonArgs)
                this.RageBuilderCommonArgs = xmlRageBuilderCommonArgs.Value;

            // RageBuilders
            foreach (XElement xmlRageBuilderElem in xmlElem.XPathSelectElements(XPathRagebuilder))
            {
                // Each Ragebuilder element becomes one conversion tool. A repeated platform
                // throws, which aborts the whole branch construction.
                ParseConversionTool(log, xmlRageBuilderElem, local);
            }

            // content
            XElement xmlContentElem = xmlElem.Element("content");
            if (null != xmlContentElem)
            {
                // Trimmed so that whitespace around the text in the XML does not become part of
                // the filename.
                _contentFilename = xmlContentElem.Value.Trim();
            }

            // Closes the scope opened by Push; it must follow every parse step that can use the
            // branch variables.
            Environment.Pop();
        }

        /// <summary>
        /// Copies each known child of Directories into its raw field. If an element name appears
        /// twice, the later value overwrites the earlier one.
        /// </summary>
        private void ParseDirectories(ILog log, XElement xmlElem, bool local)
        {
            // Directories
            XElement xmlDirsElem = xmlElem.Element(XmlElemDirectories);
            // Without a Directories element every directory field stays null. CreatePathCache and
            // Import then skip them all.
            if (null == xmlDirsElem)
                return;

            IEnumerable<XElement> dirElems = xmlDirsElem.Elements();
            foreach (XElement xmlDirElem in dirElems)
            {
                // LocalName is compared, so a namespace on a directory element does not affect
                // matching.
                switch (xmlDirElem.Name.LocalName)
                {
                    case XmlElemAnimationDirectory:
                        this.Anim = xmlDirElem.Value;
                        break;
                    case XmlElemArtDirectory:
                        this.Art = xmlDirElem.Value;
                        break;
                    case XmlElemAssetsDirectory:
                        this.Assets = xmlDirElem.Value;
                        break;
                    case XmlElemAutomationArtefactsDirectory:
                        this.AutomationArtefacts = xmlDirElem.Value;
                        break;
                    case XmlElemAudioDirectory:
                        this.Audio = xmlDirElem.Value;
                        break;
                    case XmlElemBuildDirectory:
                        this.Build = xmlDirElem.Value;
                        break;
                    case XmlElemCodeDirectory:
                        this.Code = xmlDirElem.Value;
                        break;
                    case XmlElemCommonDirectory:
                        this.Common = xmlDirElem.Value;
                        break;
                    case XmlElemExportDirectory:
                        this.Export = xmlDirElem.Value;
                        break;
                    case XmlElemFragmentTuneDirectory:
                        this.FragmentTune = xmlDirElem.Value;
                        break;
                    case XmlElemMetadataDirectory:
                        this.Metadata = xmlDirElem.Value;
                        break;
                    case XmlElemMetadataDefinitionsDirectory:
                        this.Definitions = xmlDirElem.Value;
                        break;
                    case XmlElemPreviewDirectory:
                        this.Preview = xmlDirElem.Value;
                        break;
                    case XmlElemProcessedDirectory:
                        this.Processed = xmlDirElem.Value;
                        break;
                    case XmlElemRageSourceDirectory:
                        this.RageCode = xmlDirElem.Value;
                        break;
                    case XmlElemResourceDirectory:
                        this.Resource = xmlDirElem.Value;
                        break;
                    case XmlElemResourceIndependentDirectory:
                        this.IndependentResource = xmlDirElem.Value;
                        break;
                    case XmlElemResourcePlatformDirectory:
                        this.PlatformResource = xmlDirElem.Value;
                        break;
                    case XmlElemScriptDirectory:
                        this.Script = xmlDirElem.Value;
                        break;
                    case XmlElemShadersDirectory:
                        this.Shaders = xmlDirElem.Value;
                        break;
                    case XmlElemSourceDirectory:
                        this.Source = xmlDirElem.Value;
                        break;
                    case XmlElemTextDirectory:
                        this.Text = xmlDirElem.Value;
                        break;
                    case XmlElemUiDirectory:
                        this.UI = xmlDirElem.Value;
                        break;
                    case XmlElemVaultAssetsDirectory:
                        this.VaultAssetsPath = xmlDirElem.Value;
                        break;
                    default:
                        // Unrecognised directory elements are logged as CFG0003 with their name
                        // and are otherwise ignored.
                        log.MessageCode(ConfigurationMessageCodes.CFG0003,
                            xmlDirElem.Name.LocalName);
                        break;
                }
            }
        }

        /// <summary>
        /// In local mode this only updates the enabled flag of an existing target. Otherwise it
        /// creates a Target or SparseTarget from the element and registers it under its platform.
        /// </summary>
        private void ParseBranchTarget(ILog log, XElement xmlElem, bool local)
        {
            if (local)
            {
                // Platform
                XAttribute xmlPlatformAttr = xmlElem.Attributes().FirstOrDefault(attr => ("platform" == attr.Name.LocalName));
                // The platform attribute is found by local name, so a namespace prefix on it is
                // ignored; a missing attribute becomes an empty string.
                String platformStr = (null != xmlPlatformAttr ? xmlPlatformAttr.Value : String.Empty);

                // A local target without a platform is logged as a warning and skipped, leaving
                // all targets unchanged.
                if (String.IsNullOrEmpty(platformStr))
                {
                    LogXmlInfo.Warning(log, xmlElem, "Local target has no platform attribute.");
                    return;
                }
                Platform.Platform platform = LORVIVIO.Platform.PlatformUtils.PlatformFromString(platformStr);
                // Local data can only toggle platforms already defined in the main data; an
                // unknown platform is silently ignored.
                if (this.Targets.ContainsKey(platform))
                {
                    // Enabled
                    XAttribute xmlEnabledAttr = xmlElem.Attributes().FirstOrDefault(attr => ("enabled" == attr.Name.LocalName));
                    // An absent enabled attribute disables the target. Boolean.Parse throws a
                    // FormatException on text other than true or false.
                    bool enabled = (null != xmlEnabledAttr ? Boolean.Parse(xmlEnabledAttr.Value) : false);
                    this.Targets[platform].Enabled = enabled;
                }

                // Others: Ignored.
            }
            else
            {
                // Determine the type of branch
                XAttribute typeAttribute = xmlElem.Attribute("type");
                // The type attribute selects the target class; when it is absent, the element is
                // treated as a normal Target.
                if (typeAttribute != null)
                {
                    ITarget target = null;
                    switch (typeAttribute.Value)
                    {
                        case XmlAttrTargetTypeNormal:
                            target = new Target(log, this, xmlElem);
                            break;
                        case XmlAttrTargetTypeSparse:
                            target = new SparseTarget(log, this, xmlElem);
                            break;
                        default:
                            // An unknown type value is logged as CFG0014 with the branch name, and
                            // no target is created.
                            log.MessageCode(ConfigurationMessageCodes.CFG0014, typeAttribute.Value, this.Name);
                            return;
                    }

                    // The target's platform comes from its own parse. Registration keeps the first
                    // target per platform and logs CFG0013 for later ones.
                    if (!this.Targets.ContainsKey(target.Platform))
                        this.Targets.Add(target.Platform, target);
                    else
                        log.MessageCode(ConfigurationMessageCodes.CFG0013, target.Platform, this.Name);
                }
                else
                {
                    // This default branch is the path taken by old-form Targets/Target elements
                    // that have no type attribute.
                    ITarget target = new Target(log, this, xmlElem);
                    if (!this.Targets.ContainsKey(target.Platform))
                        this.Targets.Add(target.Platform, target);
                    else
                        log.MessageCode(ConfigurationMessageCodes.CFG0013, target.Platform, this.Name);
                }
            }
        }

        /// <summary>
        /// Creates a Ragebuilder conversion tool from the element and registers it under its
        /// platform. Local data and duplicate platforms are both rejected.
        /// </summary>
        private void ParseConversionTool(ILog log, XElement xmlElem, bool local)
        {
            // Debug builds stop on the assertion; release builds log a warning and skip the
            // element.
            Debug.Assert(!local, "Platform conversion tools are not supported in local XML data.");
            if (local)
            {
                LogXmlInfo.Warning(log, xmlElem, "Platform conversion tools are not supported in local XML data.");
                return;
            }

            // The tool is constructed before the duplicate check, so its platform comes from its
            // own parse of the element.
            IPlatformConversionTool tool = new RageConversionTool(log, this, xmlElem);
            // A duplicate platform stops construction with a ConfigurationException carrying the
            // project's filename, even though the message says the tool is ignored.
            if (this.PlatformConversionTools.ContainsKey(tool.Platform))
            {
                Debug.Fail(String.Format("Already have a conversion tool for platform: {0}.  Ignoring.",
                    tool.Platform));
                throw (new ConfigurationException(String.Format("Already have a conversion tool for platform: {0}.  Ignoring.",
                    tool.Platform)) { Filename = Project.Filename });
            }

            // Reached only for a platform not yet present, so Add cannot throw on a duplicate key
            // here.
            this.PlatformConversionTools.Add(tool.Platform, tool);
        }

        /// <summary>
        /// Publishes the name and each non-empty raw directory as variables named prefix plus a
        /// fixed key. Every $( in a value is rewritten to $(prefix, so references resolve within
        /// the same prefixed set.
        /// </summary>
        private void Import(IEnvironment environment, String prefix)
        {
            // The name becomes prefix + "branch", e.g. "core_branch" when the prefix is "core_".
            if (!String.IsNullOrEmpty(_name))
                environment.Add(prefix + "branch", _name);

            if (!String.IsNullOrEmpty(_artDirectory))
            {
                // Example: with prefix "core_", "$(assets)\art" becomes "$(core_assets)\art" and
                // is stored as "core_art". With an empty prefix the string is unchanged.
                String prefixedPath = _artDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "art", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_animationDirectory))
            {
                String prefixedPath = _animationDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "anim", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_assetsDirectory))
            {
                String prefixedPath = _assetsDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "assets", prefixedPath);
                // The assets value is also published as prefix + "RS_ASSETS" with square brackets,
                // under the same rewritten string as the "assets" variable.
                environment.Add(prefix + "RS_ASSETS", prefixedPath, EnvironmentBracketType.Square);
            }

            if (!String.IsNullOrEmpty(_automationArtefactsDirectory))
            {
                String prefixedPath = _automationArtefactsDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "automationArtefacts", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_exportDirectory))
            {
                String prefixedPath = _exportDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "export", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_sourceDirectory))
            {
                String prefixedPath = _sourceDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "source", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_processedDirectory))
            {
                String prefixedPath = _processedDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "processed", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_metadataDirectory))
            {
                String prefixedPath = _metadataDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "metadata", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_metadataDefinitionsDirectory))
            {
                String prefixedPath = _metadataDefinitionsDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "definitions", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_audioDirectory))
            {
                String prefixedPath = _audioDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "audio", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_buildDirectory))
            {
                String prefixedPath = _buildDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "build", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_commonDirectory))
            {
                String prefixedPath = _commonDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "common", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_shadersDirectory))
            {
                String prefixedPath = _shadersDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "shaders", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_codeDirectory))
            {
                String prefixedPath = _codeDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "code", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_rageCodeDirectory))
            {
                String prefixedPath = _rageCodeDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "ragecode", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_previewDirectory))
            {
                String prefixedPath = _previewDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "preview", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_scriptDirectory))
            {
                String prefixedPath = _scriptDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "script", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_textDirectory))
            {
                String prefixedPath = _textDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "text", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_fragmentTuneDirectory))
            {
                String prefixedPath = _fragmentTuneDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "fragtune", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_resourceDirectory))
            {
                String prefixedPath = _resourceDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "resource", prefixedPath);
            }

            if (!String.IsNullOrEmpty(_independentResourceDirectory))
            {
                String prefixedPath = _independentResourceDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "independent", prefixedPath);
            }
            
            if (!String.IsNullOrEmpty(_vaultAssetsPath))
            {
                // The vault path is published as prefix + "vault"; its $( references are rewritten
                // like every other directory.
                String prefixedPath = _vaultAssetsPath.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "vault", prefixedPath);
            }
        }
        #endregion
    } // Branch
}
