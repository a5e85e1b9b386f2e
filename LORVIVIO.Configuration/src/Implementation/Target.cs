/*
 * Target builds one platform's data-build settings for a branch from an XML element and exposes
 * them as resolved paths and Ragebuilder command pieces. The constructor parses the element first,
 * then imports the target's variables (after the branch's own) into its environment, and only then
 * builds the path cache. This order matters because Import reads Platform and the raw path fields,
 * and the path getters used by CreatePathCache resolve through that filled environment. Path
 * fields keep their unsubstituted text, and each getter read substitutes and expands it again. The
 * Ragebuilder methods combine the branch's per-platform conversion tool, its common arguments and
 * fixed script paths, substituting through the branch environment.
 */
using LORVIVIO.Configuration.Metadata;
using LORVIVIO.Platform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// A Target represents one build of data - containing subset of directories from your Branch.
    /// </summary>
    internal class Target :
        ConfigBaseWithPathCache,
        ITarget
    {
        #region Constants
        /// <summary>
        /// Used both as the XML attribute name and as the environment variable name that Import
        /// sets to the platform.
        /// </summary>
        internal const String XmlAttrPlatform = "platform";
        internal const string XmlAttrEnabled = "enabled";
        private const String XmlElemPlatform = "Platform";
        private const String XmlElemShaderExtension = "ShaderExtension";
        private const String XmlElemDirectories = "Directories";
        private const String XmlElemResourceDirectory = "ResourceDirectory";
        private const String XmlElemShaderDirectory = "ShaderDirectory";
        private const String XmlElemNonFinalDirectory = "NonFinalResourceDirectory";
        private const String XmlAttrPath = "path";
        private const String XmlAttrShaders = "shaders";
        private const String XmlAttrShaderExtension = "shader_ext";

        /// <summary>
        /// Rage Builder Script Directory
        /// </summary>
        private const String RagebuilderScriptDirectory = 
            @"$(toolslib)/util/ragebuilder/";

        /// <summary>
        /// Rage Builder Convert File (localmode) script
        /// </summary>
        private const String RagebuilderLocalConvertScript = 
            @"$(toolslib)/util/ragebuilder/convert_file.rbs";

        /// <summary>
        /// Rage Builder Convert XGE script
        /// </summary>
        private const String RagebuilderRemoteXgeConvertScript =
            @"$(toolslib)/util/ragebuilder/convert_xge2.rbs";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Non-Final resource directory (not cut out in final builds).
        /// </summary>
        private String _nonFinalResourcePath;

        /// <summary>
        /// Resource directory.
        /// </summary>
        private String _resourcePath;

        /// <summary>
        /// Shader directory.
        /// </summary>
        private String _shaderPath;

        /// <summary>
        /// Shader extension.
        /// </summary>
        private String _shaderExtension;

        /// <summary>
        /// Indicates if target is enabled or disabled.
        /// </summary>
        private bool _isEnabled;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Parent branch.
        /// </summary>
        public IBranch Branch { get; private set; }

        /// <summary>
        /// Non-final resource directory.
        /// </summary>
        public String NonFinalResourcePath
        {
            // Substitution and expansion happen on every read, so the result follows the
            // environment's current values rather than those at load time.
            get
            {
                return (Path.GetFullPath(
                    Environment.Subst(_nonFinalResourcePath)));
            }
            private set
            {
                _nonFinalResourcePath = value;
            }
        }

        /// <summary>
        /// Platform target.
        /// </summary>
        public Platform.Platform Platform { get; private set; }

        /// <summary>
        /// Resource directory.
        /// </summary>
        public String ResourcePath
        {
            get
            {
                // Path.GetFullPath throws on a null or empty string, so callers that may see an
                // unset path check the raw field first, as CreatePathCache does.
                return (Path.GetFullPath(
                    Environment.Subst(_resourcePath)));
            }
            private set
            {
                _resourcePath = value;
            }
        }

        /// <summary>
        /// Shader directory.
        /// </summary>
        public String ShaderPath
        {
            get
            {
                return (Path.GetFullPath(
                    Environment.Subst(_shaderPath)));
            }
            private set
            {
                _shaderPath = value;
            }
        }

        /// <summary>
        /// Shader extension.
        /// </summary>
        public String ShaderExtension
        {
            get
            {
                // No substitution is applied, unlike the path properties; the value is returned
                // exactly as parsed.
                return (_shaderExtension);
            }
            private set
            {
                _shaderExtension = value;
            }
        }

        /// <summary>
        /// Indicates if target is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return (_isEnabled);
            }
            set
            {
                _isEnabled = value;
            }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Environment is created from the branch before ParseTarget so that parsing and the later
        /// Import share one environment object.
        /// </summary>
        internal Target(LORVIVIO.Base.Logging.ILog log,
            IBranch branch, XElement xmlElem)
        {
            this.Branch = branch;
            this.Environment = new Implementation.Environment(branch);
            // Parsing must finish before Import, because Import reads Platform and the raw
            // resource paths it sets.
            ParseTarget(log, xmlElem);

            Import(this.Environment);
            // This runs last so the path getters it calls substitute with the variables Import has
            // just added.
            CreatePathCache();
        }
        #endregion // Constructor(s)

        #region IEnvironment Methods (via IConfigurationItem)
        /// <summary>
        /// Environment object.
        /// </summary>
        public LORVIVIO.Base.IEnvironment Environment
        {
            get;
            private set;
        }

        /// <summary>
        /// Import environent data.
        /// </summary>
        /// <param name="environment"></param>
        /// <remarks>
        /// This imports both the Branch and the Project.
        /// </remarks>
        public void Import(LORVIVIO.Base.IEnvironment environment)
        {
            // Branch (and through it project) variables go in first, so the target's values are
            // added on top of them.
            this.Branch.Import(environment);

            environment.Add(XmlAttrPlatform, this.Platform.ToString());
            // The raw, unsubstituted resource paths are stored, so any $(...) tokens they contain
            // are resolved later by whoever substitutes with this environment.
            environment.Add("target", _resourcePath);
            environment.Add("target_nonfinal", _nonFinalResourcePath);
        }
        #endregion // IEnvironment Methods (via IConfigurationItem)

        #region IHasEnvironment Methods
        /// <summary>
        /// Returns the code/tool executable path.
        /// </summary>   
        public virtual string GetRagebuilderExecutable()
        {
            IBranch branch = this.Branch;
            Platform.Platform platform = this.Platform;

            // The tool entry is looked up by this target's platform and its path is resolved with
            // the branch environment, not the target's own.
            String path = branch.PlatformConversionTools[platform].ExecutablePath;
            path = branch.Environment.Subst(path);
            return path;
        }

        /// <summary>
        /// Returns rage builder convert XGE arguments.
        /// </summary>
        public string GetRagebuilderConvertXGEArguments()
        {
            // XGE mode gets no script path in the arguments; the script is fetched separately via
            // GetRagebuilderConvertXGEScript.
            return GetRagebuilderArguments(false);
        }

        /// <summary>
        /// Returns rage builder convert XGE script.
        /// </summary>
        public string GetRagebuilderConvertXGEScript()
        {
            // Returned with its $(toolslib) token unsubstituted; the caller must resolve it.
            return RagebuilderRemoteXgeConvertScript;
        }

        /// <summary>
        /// Returns rage builder convert script directory.
        /// </summary>
        public string GetRagebuilderScriptDirectory()
        {
            return RagebuilderScriptDirectory;
        }

        /// <summary>
        /// Returns rage builder convert local mode arguments.
        /// </summary>
        public string GetRagebuilderConvertLocalArguments()
        {
            return GetRagebuilderArguments(true);
        }
        #endregion // IHasEnvironment Methods

        #region Private Methods
        /// <summary>
        /// Create list of valid path dependencies (for caching).
        /// </summary>
        private void CreatePathCache()
        {
            // Raw fields are tested instead of the properties, which would run GetFullPath on an
            // unset value; a path is cached only when configured.
            if (!String.IsNullOrEmpty(_nonFinalResourcePath))
                AddPathToCache(this.NonFinalResourcePath);
            if (!String.IsNullOrEmpty(_resourcePath))
                AddPathToCache(this.ResourcePath);
            if (!String.IsNullOrEmpty(_shaderPath))
                AddPathToCache(this.ShaderPath);
        }

        /// <summary>
        /// Create a target from XML element.
        /// </summary>
        /// <param name="xmlElem">Xml Element</param>
        private void ParseTarget(LORVIVIO.Base.Logging.ILog log,
            XElement xmlElem)
        {
            // Attributes are read first, so the Platform and ShaderExtension elements and the
            // Directories entries that follow override any matching attribute values.
            ParseTargetAttributes(log, xmlElem);
            XElement xmlPlatform = xmlElem.Element(XmlElemPlatform);
            XElement xmlShaderExt = xmlElem.Element(XmlElemShaderExtension);

            if (null != xmlPlatform)
            {
                String platformString = xmlPlatform.Value.Trim();
                this.Platform = LORVIVIO.Platform.PlatformUtils.PlatformFromString(platformString);
            }
            else
            {
                // This is logged whenever the element is absent, even if a platform attribute was
                // already read; Platform then keeps whatever value the attributes gave it.
                log.MessageCode(ConfigurationMessageCodes.CFG0002,
                    "Missing 'Platform' element for Target (" +
                    this.Branch.Project.Name + " " + this.Branch.Name + ")");
            }
            if (null != xmlShaderExt)
            {
                this.ShaderExtension = xmlShaderExt.Value.Trim();
            }
            else
            {
                log.MessageCode(ConfigurationMessageCodes.CFG0002,
                    "Missing 'ShaderExtension' element for Target (" +
                    this.Branch.Project.Name + " " + this.Branch.Name + ")");
            }
            // Directory children parsed here replace the path and shaders attribute values read
            // earlier.
            ParseDirectories(log, xmlElem);
        }

        /// <summary>
        /// Parse target node attributes.
        /// </summary>
        private void ParseTargetAttributes(LORVIVIO.Base.Logging.ILog log,
            XElement xmlElem)
        {
            // Attributes not matched below are ignored without logging.
            foreach (XAttribute xmlAttr in xmlElem.Attributes())
            {
                switch (xmlAttr.Name.LocalName)
                {
                    case XmlAttrPlatform:
                        {
                            String platformString = xmlAttr.Value.Trim();
                            this.Platform = LORVIVIO.Platform.PlatformUtils.PlatformFromString(platformString);
                        }
                        break;
                    case XmlAttrPath:
                        // For example, path=" $(build)/ps3 " is stored as "$(build)/ps3", and the
                        // $(build) token is resolved later by the ResourcePath getter.
                        this.ResourcePath = xmlAttr.Value.Trim();
                        break;
                    case XmlAttrShaders:
                        this.ShaderPath = xmlAttr.Value.Trim();
                        break;
                    case XmlAttrShaderExtension:
                        this.ShaderExtension = xmlAttr.Value.Trim();
                        break;
                }
            }
        }

        /// <summary>
        /// Parse target directories.
        /// </summary>
        /// <param name="xmlElem"></param>
        private void ParseDirectories(LORVIVIO.Base.Logging.ILog log,
            XElement xmlElem)
        {
            XElement xmlDirectories = xmlElem.Element(XmlElemDirectories);
            // With no Directories element, the paths keep whatever the attributes set, possibly
            // null.
            if (null == xmlDirectories)
                return; // No Custom Folder Structure

            IEnumerable<XElement> xmlFolders = xmlDirectories.Elements();
            // If a directory kind repeats, the last occurrence wins, since each case simply
            // overwrites the field.
            foreach (XElement xmlDirectory in xmlFolders)
            {
                switch (xmlDirectory.Name.LocalName)
                {
                    case XmlElemResourceDirectory:
                        // Element text is taken as is, without the Trim applied to attribute
                        // values.
                        this.ResourcePath = xmlDirectory.Value;
                        break;
                    case XmlElemShaderDirectory:
                        this.ShaderPath = xmlDirectory.Value;
                        break;
                    case XmlElemNonFinalDirectory:
                        this.NonFinalResourcePath = xmlDirectory.Value;
                        break;
                    default:
                        // Unknown child elements are reported by name under CFG0003 and skipped;
                        // parsing continues with the next child.
                        log.MessageCode(ConfigurationMessageCodes.CFG0003, 
                            xmlDirectory.Name.LocalName);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns rage builder platform + common convert arguments.
        /// </summary>
        /// <param name="isLocal"></param>
        /// <returns></returns>
        private String GetRagebuilderArguments(bool isLocal = false)
        {
            IBranch branch = this.Branch;
            Platform.Platform platform = this.Platform;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // With isLocal true the result is "<resolved convert_file.rbs> -platform P <common
            // args>"; with false it is "-platform P <common args>", where P is the Ragebuilder
            // name for this platform.
            if (isLocal)
            {
                sb.AppendFormat("{0} ",
                    branch.Environment.Subst(RagebuilderLocalConvertScript));
            }
            sb.AppendFormat("-platform {0} ",
                LORVIVIO.Platform.PlatformExtensions.PlatformToRagebuilderPlatform(platform));
            sb.Append(branch.RageBuilderCommonArgs);
            // The whole string is substituted once more, so $(...) tokens inside
            // RageBuilderCommonArgs are resolved with the branch environment too.
            return branch.Environment.Subst(sb.ToString());
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Configuration.Implementation namespace
