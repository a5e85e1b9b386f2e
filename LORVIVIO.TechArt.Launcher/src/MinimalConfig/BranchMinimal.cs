/*
 * Builds a branch description from one XML element and publishes its directory settings as
 * environment variables. The constructor creates an environment from the owning project, reads the
 * branch name and directory paths either from a Name child with Directories children or from
 * attributes on the element, then imports those values into that environment. Import writes each
 * non-empty value up to three times: unprefixed, with the "core_" prefix and with the
 * "tu_or_core_" prefix, rewriting every "$(" macro opener so prefixed entries refer to prefixed
 * variables. The directory properties keep the raw strings and expand them through the environment
 * on every read, so parsing and importing must finish before they are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;

namespace LORVIVIO.TechArt.Launcher.MinimalConfig
{
    /// <summary>
    /// Besides the branch data, the object owns the environment its paths resolve against, so it
    /// can both feed variables into an environment and be read through one.
    /// </summary>
    internal class BranchMinimal : IBranch, ICanImportEnvironment, IHasEnvironment
    {
        /// <summary>
        /// Steps run in a fixed order: the project is stored, the environment is built from it, the
        /// XML is parsed into the raw fields, and only then are those fields imported, because
        /// Import reads them. A ConfigurationException from a missing attribute or a
        /// NotSupportedException for a DLC project leaves the constructor, so no instance is
        /// returned in those cases.
        /// </summary>
        public BranchMinimal(ILog log, IProject project, XElement xmlElem)
        {
            // Assigned first because the next step builds the environment from it and the parse
            // and import steps read it.
            this.Project = project;
            // The explicit cast throws InvalidCastException for a non-null project that does not
            // implement ICanImportEnvironment; a null project passes through the cast as null.
            this.Environment = new EnvironmentMinimal((ICanImportEnvironment)this.Project);
            // The local flag is passed as false.
            ParseBranch(log, xmlElem, false);
            // Imports into this branch's own environment, the same instance every directory getter
            // later expands against.
            Import(this.Environment);
        }

        /// <summary>
        /// Read an attribute from an element.
        /// </summary>
        /// <param name="configElement"></param>
        /// <param name="attr"></param>
        /// <returns></returns>
        protected string ReadAttribute(XElement elem, String attr)
        {
            // Attribute lookup uses the given string as a namespace-free name, so spelling and
            // case must match the XML exactly.
            XAttribute attribute = elem.Attribute(attr);
            if (attribute == null)
            {
                // A missing attribute is fatal rather than defaulted; for an element named Branch
                // without an art attribute the message reads "Unable to read the 'art' attribute
                // under the 'Branch' element."
                throw new ConfigurationException(String.Format(
                    "Unable to read the '{0}' attribute under the '{1}' element.", attr, elem.Name));
            }
            // An attribute that is present but empty comes back as an empty string; Import later
            // skips it instead of adding a blank entry.
            return (attribute.Value);
        }

        /// <summary>
        /// Parse Branch element with attributes; existing deprecated format.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="xmlElem"></param>
        void ParseBranchAttributes(ILog log, XElement xmlElem, bool local)
        {
            // Requires all seventeen attributes read here: the first missing one throws and the
            // remaining ones are not read. This format supplies no automation artefacts, source,
            // resource, independent or platform resource, UI or vault paths, so those fields stay
            // null and Import adds no variables for them.
            this.Art = ReadAttribute(xmlElem, "art");
            this.Anim = ReadAttribute(xmlElem, "anim");
            this.Assets = ReadAttribute(xmlElem, "assets");
            this.Export = ReadAttribute(xmlElem, "export");
            this.Processed = ReadAttribute(xmlElem, "processed");
            this.Metadata = ReadAttribute(xmlElem, "metadata");
            this.Definitions = ReadAttribute(xmlElem, "definitions");
            this.Build = ReadAttribute(xmlElem, "build");
            this.Common = ReadAttribute(xmlElem, "common");
            this.Shaders = ReadAttribute(xmlElem, "shaders");
            this.Code = ReadAttribute(xmlElem, "code");
            this.RageCode = ReadAttribute(xmlElem, "ragecode");
            this.Preview = ReadAttribute(xmlElem, "preview");
            this.Script = ReadAttribute(xmlElem, "script");
            this.Audio = ReadAttribute(xmlElem, "audio");
            // The 'tune' attribute fills FragmentTune, which Import publishes under the key
            // "fragtune".
            this.FragmentTune = ReadAttribute(xmlElem, "tune");
            this.Text = ReadAttribute(xmlElem, "text");
        }

        /// <summary>
        /// Parse branch element with either new name-based parsing or
        /// deprecated attribute-based parse.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="xmlElem"></param>
        void ParseBranch(ILog log, XElement xmlElem, bool local)
        {
            // The string converts to a namespace-free XName, so only an unqualified Name child
            // selects the element-based format; its presence alone decides, even when no
            // Directories element follows.
            XElement xmlName = xmlElem.Element(XML_ELEM_NAME);
            if (xmlName != null)
            {
                // Value joins all text inside the element, including text of any nested children.
                this.Name = xmlName.Value;
                ParseDirectories(log, xmlElem, local);
            }
            else
            {
                // The fallback is logged only at debug level, so a file in the attribute format
                // loads without any warning.
                log.Debug("Missing Name element for branch (" +
                          this.Project.Name + " " +
                          this.Name + "). Falling back to attribute-based parse.");
                // In this format the name itself is a required attribute, so a missing 'name'
                // throws before any directory is read.
                this.Name = ReadAttribute(xmlElem, "name");
                ParseBranchAttributes(log, xmlElem, local);
            }
        }

        /// <summary>
        /// Parse new directories syntax.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="xmlDirs"></param>
        private void ParseDirectories(ILog log, XElement xmlBranch, bool local)
        {
            // Without a Directories child the branch keeps only its name; every directory field
            // stays null and Import publishes just the branch entry.
            XElement xmlDirs = xmlBranch.Element(XML_ELEM_DIRECTORIES);
            if (xmlDirs == null)
                return;

            // Only direct children are visited. When the same element appears twice, the later one
            // overwrites the earlier value.
            foreach (XElement xmlDir in xmlDirs.Elements())
            {
                // Matching on the local name ignores any namespace on the child, but the
                // comparison is case-sensitive, and a name with no case falls through the switch
                // and is skipped without an error.
                switch (xmlDir.Name.LocalName)
                {
                    case XML_ELEM_ANIMATION_DIRECTORY:
                        this.Anim = xmlDir.Value;
                        break;
                    case XML_ELEM_ART_DIRECTORY:
                        this.Art = xmlDir.Value;
                        break;
                    case XML_ELEM_ASSETS_DIRECTORY:
                        this.Assets = xmlDir.Value;
                        break;
                    // The element is spelled AutomationArtefactDirectory, singular, unlike the
                    // property it fills.
                    case XML_ELEM_AUTOMATION_ARTEFACTS_DIRECTORY:
                        this.AutomationArtefacts = xmlDir.Value;
                        break;
                    case XML_ELEM_AUDIO_DIRECTORY:
                        this.Audio = xmlDir.Value;
                        break;
                    case XML_ELEM_BUILD_DIRECTORY:
                        this.Build = xmlDir.Value;
                        break;
                    case XML_ELEM_CODE_DIRECTORY:
                        this.Code = xmlDir.Value;
                        break;
                    case XML_ELEM_COMMON_DIRECTORY:
                        this.Common = xmlDir.Value;
                        break;
                    case XML_ELEM_EXPORT_DIRECTORY:
                        this.Export = xmlDir.Value;
                        break;
                    case XML_ELEM_FRAGMENT_TUNE_DIRECTORY:
                        this.FragmentTune = xmlDir.Value;
                        break;
                    case XML_ELEM_METADATA_DIRECTORY:
                        this.Metadata = xmlDir.Value;
                        break;
                    case XML_ELEM_METADATA_DEFINITIONS_DIRECTORY:
                        this.Definitions = xmlDir.Value;
                        break;
                    case XML_ELEM_PREVIEW_DIRECTORY:
                        this.Preview = xmlDir.Value;
                        break;
                    case XML_ELEM_PROCESSED_DIRECTORY:
                        this.Processed = xmlDir.Value;
                        break;
                    case XML_ELEM_RAGE_SOURCE_DIRECTORY:
                        this.RageCode = xmlDir.Value;
                        break;
                    case XML_ELEM_RESOURCE_DIRECTORY:
                        this.Resource = xmlDir.Value;
                        break;
                    case XML_ELEM_RESOURCE_INDEPENDENT_DIRECTORY:
                        this.IndependentResource = xmlDir.Value;
                        break;
                    // Stored here and exposed through PlatformResource.
                    case XML_ELEM_RESOURCE_PLATFORM_DIRECTORY:
                        this.PlatformResource = xmlDir.Value;
                        break;
                    case XML_ELEM_SCRIPT_DIRECTORY:
                        this.Script = xmlDir.Value;
                        break;
                    case XML_ELEM_SHADERS_DIRECTORY:
                        this.Shaders = xmlDir.Value;
                        break;
                    case XML_ELEM_SOURCE_DIRECTORY:
                        this.Source = xmlDir.Value;
                        break;
                    case XML_ELEM_TEXT_DIRECTORY:
                        this.Text = xmlDir.Value;
                        break;
                    // The element is spelled UiDirectory, with that casing.
                    case XML_ELEM_UI_DIRECTORY:
                        this.UI = xmlDir.Value;
                        break;
                    // Feeds VaultAssetsPath, whose getter substitutes macros but does not turn the
                    // result into a full path.
                    case XML_ELEM_VAULT_ASSETS_DIRECTORY:
                        this.VaultAssetsPath = xmlDir.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Import settings into an environment.
        /// </summary>
        /// <param name="environment"></param>
        public void Import(IEnvironment environment)
        {
            // The project's own settings go in first so branch entries added afterwards can refer
            // to them. The cast throws InvalidCastException for a project that does not implement
            // ICanImportEnvironment; a null project yields null and this step is skipped.
            ICanImportEnvironment importEnvironment = (ICanImportEnvironment)Project;
            if (null != importEnvironment)
                importEnvironment.Import(environment);
            // Unprefixed pass: with the empty prefix each "$(" is replaced by itself, and keys are
            // plain, such as "art" and "branch".
            Import(environment, String.Empty);
            // The prefixed passes need a project because they test it for DLC; with a null project
            // only the unprefixed entries exist.
            if (null != this.Project)
            {
                // For a DLC project this throws after the unprefixed entries were already added,
                // so the environment is left holding only that first pass.
                ImportCoreBranch(environment, CORE_BRANCH_ENVIRONMENT_PREFIX);
                // Runs only after the core_ pass succeeded, adding the same values a third time
                // under tu_or_core_.
                ImportTuOrCoreBranch(environment);
            }
        }

        /// <summary>
        /// Publishes this branch's values under the given prefix; a DLC project is refused before
        /// anything is added in this pass.
        /// </summary>
        private void ImportCoreBranch(IEnvironment environment, String prefix)
        {
            if (this.Project is IProjectDLC)
                throw new NotSupportedException("DLC Project loading is not currently supported by minimal config.");

            Import(environment, prefix);
        }

        /// <summary>
        /// Repeats the DLC refusal, then publishes the same values under the tu_or_core_ prefix.
        /// </summary>
        private void ImportTuOrCoreBranch(IEnvironment environment)
        {
            // Abort.  HARD.  We cannot guess for DLC.
            if (this.Project is IProjectDLC)
                throw new NotSupportedException("DLC Project loading is not currently supported by minimal config.");

            Import(environment, TU_OR_CORE_BRANCH_ENVIRONMENT_PREFIX);
        }

        /// <summary>
        /// Adds prefix plus key for the branch name and each non-empty directory field; null and
        /// empty values are skipped. Fields are read raw, not through the properties, so no
        /// expansion or GetFullPath happens here. Replace rewrites every "$(" in the value, so with
        /// prefix "core_" a field "$(assets)/art/$(branch)" is added under "core_art" as
        /// "$(core_assets)/art/$(core_branch)".
        /// </summary>
        private void Import(IEnvironment environment, String prefix)
        {
            // The name is added literally; no "$(" rewriting is applied to it.
            if (!String.IsNullOrEmpty(this.Name))
                environment.Add(prefix + "branch", this.Name);
            // art/
            if (!String.IsNullOrEmpty(_artDirectory))
            {
                // Text outside "$(" is copied unchanged, so a value with no macro, such as
                // "X:/art", is added as is under every prefix.
                String artDirectory = _artDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "art", artDirectory);
            }
            // anim/
            if (!String.IsNullOrEmpty(_animationDirectory))
            {
                String animationDirectory = _animationDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "anim", animationDirectory);
            }
            // assets/
            if (!String.IsNullOrEmpty(_assetsDirectory))
            {
                String assetsDirectory = _assetsDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "assets", assetsDirectory);
            }
            // automation artefacts/
            if (!String.IsNullOrEmpty(_automationArtefactsDirectory))
            {
                // The key is camel-case "automationArtefacts", unlike the lower-case keys around
                // it, so lookups must use that spelling.
                String assetsDirectory = _automationArtefactsDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "automationArtefacts", assetsDirectory);
            }
            // export/
            if (!String.IsNullOrEmpty(_exportDirectory))
            {
                String exportDirectory = _exportDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "export", exportDirectory);
            }
            // source/
            if (!String.IsNullOrEmpty(_sourceDirectory))
            {
                String sourceDirectory = _sourceDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "source", sourceDirectory);
            }
            // processed/
            if (!String.IsNullOrEmpty(_processedDirectory))
            {
                String processedDirectory = _processedDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "processed", processedDirectory);
            }
            // metadata/
            if (!String.IsNullOrEmpty(_metadataDirectory))
            {
                String metadataDirectory = _metadataDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "metadata", metadataDirectory);
            }
            // definitions/
            if (!String.IsNullOrEmpty(_metadataDefinitionsDirectory))
            {
                String metadataDefsDirectory = _metadataDefinitionsDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "definitions", metadataDefsDirectory);
            }
            // audio/
            if (!String.IsNullOrEmpty(_audioDirectory))
            {
                String audioDirectory = _audioDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "audio", audioDirectory);
            }
            // build/
            if (!String.IsNullOrEmpty(_buildDirectory))
            {
                String buildDirectory = _buildDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "build", buildDirectory);
            }
            // common/
            if (!String.IsNullOrEmpty(_commonDirectory))
            {
                String commonDirectory = _commonDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "common", commonDirectory);
            }
            // shaders/
            if (!String.IsNullOrEmpty(_shadersDirectory))
            {
                String shadersDirectory = _shadersDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "shaders", shadersDirectory);
            }
            // code/
            if (!String.IsNullOrEmpty(_codeDirectory))
            {
                String codeDirectory = _codeDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "code", codeDirectory);
            }
            // code/rage/
            if (!String.IsNullOrEmpty(_rageCodeDirectory))
            {
                String rageDirectory = _rageCodeDirectory.Replace("$(", String.Format("$({0}", prefix));
                // Published under "ragecode", matching the attribute name of the older format.
                environment.Add(prefix + "ragecode", rageDirectory);
            }
            if (!String.IsNullOrEmpty(_previewDirectory))
            {
                string previewDir = _previewDirectory.Replace("$(", String.Format("$({0}", prefix));
                // Published under "preview".
                environment.Add(prefix + "preview", previewDir);
            }
            // script/
            if (!String.IsNullOrEmpty(_scriptDirectory))
            {
                String scriptDirectory = _scriptDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "script", scriptDirectory);
            }
            // text/
            if (!String.IsNullOrEmpty(_textDirectory))
            {
                String textDirectory = _textDirectory.Replace("$(", String.Format("$({0}", prefix));
                environment.Add(prefix + "text", textDirectory);
            }
            // tune/
            if (!String.IsNullOrEmpty(_fragmentTuneDirectory))
            {
                String fragTuneDirectory = _fragmentTuneDirectory.Replace("$(", String.Format("$({0}", prefix));
                // Published under "fragtune", not under "tune" as in the attribute format.
                environment.Add(prefix + "fragtune", fragTuneDirectory);
            }
            // ResourceDirectory
            if (!String.IsNullOrEmpty(_resourceDirectory))
            {
                string resourceDir = _resourceDirectory.Replace("$(", String.Format("$({0}", prefix));
                // Published under "resource".
                environment.Add(prefix + "resource", resourceDir);
            }
            // ResourceIndependentDirectory
            if (!String.IsNullOrEmpty(_independentResourceDirectory))
            {
                string indResourceDir = _independentResourceDirectory.Replace("$(", String.Format("$({0}", prefix));
                // Published under "independent", without a resource word in the key.
                environment.Add(prefix + "independent", indResourceDir);
            }
            // Vault
            if (!String.IsNullOrEmpty(_vaultAssetsPath))
            {
                String vaultDirectory = _vaultAssetsPath.Replace("$(", String.Format("$({0}", prefix));
                // Published under "vault"; the stored value is the raw vault path, before any
                // substitution.
                environment.Add(prefix + "vault", vaultDirectory);
            }
        }
        #region IBranch Interface Methods
        public bool IsRootedPath(string path, out string prefix)
        {
            throw new NotImplementedException();
        }

        public bool IsRootedPath(string prefix, string filename)
        {
            throw new NotImplementedException();
        }
        public void ParseLocal(ILog log, XElement xmlElem)
        {
            throw new NotImplementedException();
        }
        #endregion // IBranch Interface Methods

        #region IBranch Properties

        /// <summary>
        /// Art directory.
        /// </summary>
        public string Art
        {
            // Each read expands the raw value through Environment.Subst and then Path.GetFullPath,
            // so a result that is still relative is resolved against the process's current
            // directory at the time of the call, and results follow later changes to either.
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_artDirectory))); }
            // Private setters store the raw, unexpanded text; only the parse methods write them.
            private set { _artDirectory = value; }
        }

        /// <summary>
        /// Animation directory.
        /// </summary>
        public string Anim
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_animationDirectory))); }
            private set { _animationDirectory = value; }
        }

        /// <summary>
        /// Assets directory.
        /// </summary>
        public string Assets
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_assetsDirectory))); }
            private set { _assetsDirectory = value; }
        }

        /// <summary>
        /// Automation Artefact directory.
        /// </summary>
        public string AutomationArtefacts
        {
            // Only the element-based format fills this value.
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_automationArtefactsDirectory))); }
            private set { _automationArtefactsDirectory = value; }
        }

        /// <summary>
        /// Export directory.
        /// </summary>
        public string Export
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_exportDirectory))); }
            private set { _exportDirectory = value; }
        }

        /// <summary>
        /// Source working directory.
        /// </summary>
        public string Source
        {
            // Only the element-based format fills this value.
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_sourceDirectory))); }
            private set { _sourceDirectory = value; }
        }

        /// <summary>
        /// Processed directory.
        /// </summary>
        public string Processed
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_processedDirectory))); }
            private set { _processedDirectory = value; }
        }

        /// <summary>
        /// Metadata directory.
        /// </summary>
        public string Metadata
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_metadataDirectory))); }
            private set { _metadataDirectory = value; }
        }

        /// <summary>
        /// Metadata Defs directory.
        /// </summary>
        public string Definitions
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_metadataDefinitionsDirectory))); }
            private set { _metadataDefinitionsDirectory = value; }
        }

        /// <summary>
        /// Audio directory.
        /// </summary>
        public string Audio
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_audioDirectory))); }
            private set { _audioDirectory = value; }
        }

        /// <summary>
        /// Build directory.
        /// </summary>
        public string Build
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_buildDirectory))); }
            private set { _buildDirectory = value; }
        }

        /// <summary>
        /// Common directory.
        /// </summary>
        public string Common
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_commonDirectory))); }
            private set { _commonDirectory = value; }
        }

        /// <summary>
        /// Shaders directory.
        /// </summary>
        public string Shaders
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_shadersDirectory))); }
            private set { _shadersDirectory = value; }
        }
        
        /// <summary>
        /// Code directory.
        /// </summary>
        public string Code
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_codeDirectory))); }
            private set { _codeDirectory = value; }
        }

        /// <summary>
        /// Code/RAGE directory.
        /// </summary>
        public string RageCode
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_rageCodeDirectory))); }
            private set { _rageCodeDirectory = value; }
        }

        public string Resource
        {
            // Only the element-based format fills this value.
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_resourceDirectory))); }
            private set { _resourceDirectory = value; }
        }

        public string IndependentResource
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_independentResourceDirectory))); }
            private set { _independentResourceDirectory = value; }
        }

        public string PlatformResource
        {
            // Read from ResourcePlatformDirectory; only the element-based format fills it.
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_platformResourceDirectory))); }
            private set { _platformResourceDirectory = value; }
        }

        /// <summary>
        /// Preview working directory.
        /// </summary>
        public string Preview
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_previewDirectory))); }
            private set { _previewDirectory = value; }
        }

        /// <summary>
        /// Script directory.
        /// </summary>
        public string Script
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_scriptDirectory))); }
            private set { _scriptDirectory = value; }
        }

        /// <summary>
        /// Fragment tune directory.
        /// </summary>
        public string FragmentTune
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_fragmentTuneDirectory))); }
            private set { _fragmentTuneDirectory = value; }
        }

        /// <summary>
        /// Text directory.
        /// </summary>
        public string Text
        {
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_textDirectory))); }
            private set { _textDirectory = value; }
        }

        /// <summary>
        /// UI Directory
        /// </summary>
        public string UI
        {
            // Read from UiDirectory; only the element-based format fills it.
            get { return (System.IO.Path.GetFullPath(Environment.Subst(_uiDirectory))); }
            private set { _uiDirectory = value; }
        }

        /// <summary>
        /// <para>Vault assets path for this branch (without volume)</para>
        /// </summary>
        public string VaultAssetsPath
        {
            // Unlike the other paths this is only substituted, not passed to GetFullPath, so it
            // keeps the form written in the configuration with no volume added.
            get { return (Environment.Subst(_vaultAssetsPath)); }
            private set { _vaultAssetsPath = value; }
        }

        public string CacheDirectory
        {
            get { throw new NotImplementedException(); }
        }

        public string Content
        {
            get { throw new NotImplementedException(); }
        }

        public string ContentDirectory
        {
            get { throw new NotImplementedException(); }
        }

        public bool Locked
        {
            get { throw new NotImplementedException(); }
        }
        #pragma warning disable 1591

        /// <summary>
        /// Set once during parsing, from either the Name element or the name attribute.
        /// </summary>
        public string Name { get; private set; }
        
        /// <summary>
        /// Created in the constructor before parsing and never replaced; every directory getter
        /// expands against it.
        /// </summary>
        public IEnvironment Environment 
        { 
            get; 
        }
        
        public IDictionary<LORVIVIO.Platform.Platform, IPlatformConversionTool> PlatformConversionTools 
        {
            get { throw new NotImplementedException(); }
        }
        
        public string GetCommandLineConfig()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Assigned in the constructor; the import steps cast it and test it for DLC.
        /// </summary>
        public IProject Project
        {
            get;
        }
        
        public string RageBuilderCommonArgs 
        { 
            get { throw new NotImplementedException(); }
        }
        
        public IDictionary<LORVIVIO.Platform.Platform, ITarget> Targets 
        {
            get { throw new NotImplementedException(); }
        }
        #pragma warning restore 1591
        #endregion // IBranch Properties

        #region Common Branch Attributes / Constants
        /// <summary>
        /// Prepended both to environment keys and to every "$(" macro opener during the prefixed
        /// import passes.
        /// </summary>
        private const String CORE_BRANCH_ENVIRONMENT_PREFIX = "core_";
        private const String TU_OR_CORE_BRANCH_ENVIRONMENT_PREFIX = "tu_or_core_";
        /// <summary>
        /// Element names for the element-based format, matched against local names with case.
        /// </summary>
        private const String XML_ELEM_NAME = "Name";
        private const String XML_ELEM_DIRECTORIES = "Directories";
        private const String XML_ELEM_ANIMATION_DIRECTORY = "AnimationDirectory";
        private const String XML_ELEM_ART_DIRECTORY = "ArtDirectory";
        private const String XML_ELEM_ASSETS_DIRECTORY = "AssetsDirectory";
        private const String XML_ELEM_AUDIO_DIRECTORY = "AudioDirectory";
        /// <summary>
        /// Spelled with singular "Artefact", unlike the property and the environment key.
        /// </summary>
        private const String XML_ELEM_AUTOMATION_ARTEFACTS_DIRECTORY = "AutomationArtefactDirectory";
        private const String XML_ELEM_BUILD_DIRECTORY = "BuildDirectory";
        private const String XML_ELEM_CODE_DIRECTORY = "CodeDirectory";
        private const String XML_ELEM_COMMON_DIRECTORY = "CommonDirectory";
        private const String XML_ELEM_EXPORT_DIRECTORY = "ExportDirectory";
        private const String XML_ELEM_FRAGMENT_TUNE_DIRECTORY = "FragmentTuneDirectory";
        private const String XML_ELEM_METADATA_DIRECTORY = "MetadataDirectory";
        private const String XML_ELEM_METADATA_DEFINITIONS_DIRECTORY = "MetadataDefinitionsDirectory";
        private const String XML_ELEM_PREVIEW_DIRECTORY = "PreviewDirectory";
        private const String XML_ELEM_PROCESSED_DIRECTORY = "ProcessedDirectory";
        private const String XML_ELEM_RAGE_SOURCE_DIRECTORY = "RageSourceDirectory";
        private const String XML_ELEM_RESOURCE_DIRECTORY = "ResourceDirectory";
        private const String XML_ELEM_RESOURCE_INDEPENDENT_DIRECTORY = "ResourceIndependentDirectory";
        private const String XML_ELEM_RESOURCE_PLATFORM_DIRECTORY = "ResourcePlatformDirectory";
        private const String XML_ELEM_SCRIPT_DIRECTORY = "ScriptDirectory";
        private const String XML_ELEM_SHADERS_DIRECTORY = "ShadersDirectory";
        private const String XML_ELEM_SOURCE_DIRECTORY = "SourceDirectory";
        private const String XML_ELEM_TEXT_DIRECTORY = "TextDirectory";
        /// <summary>
        /// Spelled "Ui", which differs from the UI property name.
        /// </summary>
        private const String XML_ELEM_UI_DIRECTORY = "UiDirectory";
        private const String XML_ELEM_VAULT_ASSETS_DIRECTORY = "VaultAssetsDirectory";

        /// <summary>
        /// Raw directory strings as read from XML, before any macro expansion; null when the chosen
        /// format did not supply them.
        /// </summary>
        private String _assetsDirectory;
        private String _automationArtefactsDirectory;
        private String _contentFilename;
        private String _exportDirectory;
        private String _sourceDirectory;
        private String _processedDirectory;
        private String _metadataDirectory;
        private String _metadataDefinitionsDirectory;
        private String _audioDirectory;
        private String _buildDirectory;
        private String _commonDirectory;
        private String _shadersDirectory;
        private String _codeDirectory;
        private String _rageCodeDirectory;
        private String _animationDirectory;
        private String _artDirectory;
        private String _resourceDirectory;
        private String _independentResourceDirectory;
        private String _platformResourceDirectory;
        private String _previewDirectory;
        private String _scriptDirectory;
        private String _fragmentTuneDirectory;
        private String _textDirectory;
        private String _uiDirectory;
        private String _vaultAssetsPath;
        #endregion // Common Project Attributes / Constants

    }
    
} // LORVIVIO.TechArt.Launcher.MinimalConfig namespace
