/*
 * Reads the identifying and location fields of a project from an XML element and exposes them,
 * expanding path values through a private environment on every read. The abstract base handles
 * key, friendly name, root directory and configuration filename. The core subclass adds
 * content-pack and local-override configuration filenames in the same way. An absent element
 * leaves its field null. The private environment is built from the one passed in and gains "name"
 * and "root" entries before any path is read.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.Base;
using LORVIVIO.Platform;
using LORVIVIO.Base.Logging;
using System.Xml;
using System.Xml.XPath;

namespace LORVIVIO.Configuration.Implementation
{
    internal abstract class ProjectSummary : ConfigBase, IProjectSummary
    {
        #region Member Data

        /// <summary>
        /// This field is protected so the subclass can substitute its extra filenames against the
        /// same variables.
        /// </summary>
        protected readonly IEnvironment _environment;
        private readonly String _key;
        private readonly String _friendlyName;
        private readonly String _rootDirectory;
        private readonly String _configurationFilename;
        #endregion // Member Data

        #region Xml Elements
        private const String XmlElementKey = "Key";
        private const String XmlElementFriendlyName = "FriendlyName";
        private const String XmlElementConfigurationFilename = "ConfigurationFilename";
        private const String XmlElementRootDirectory = "RootDirectory";
        #endregion // Xml Elements

        #region Constructor
        protected ProjectSummary(IEnvironment environment, XElement xmlElem)
        {
            if (null == environment)
                throw new ArgumentNullException("environment");

            // A missing element leaves the field null, and any value found is stored unexpanded;
            // substitution happens only in the getters.
            XElement xmlKeyElem = xmlElem.Element(XmlElementKey);
            if (null != xmlKeyElem)
                _key = xmlKeyElem.Value;

            XElement xmlFriendlyNameElem = xmlElem.Element(XmlElementFriendlyName);
            if (null != xmlFriendlyNameElem)
                _friendlyName = xmlFriendlyNameElem.Value;

            XElement xmlConfigFilenameElem = xmlElem.Element(XmlElementConfigurationFilename);
            if (null != xmlConfigFilenameElem)
                _configurationFilename = xmlConfigFilenameElem.Value;

            XElement xmlRootDirectoryElem = xmlElem.Element(XmlElementRootDirectory);
            if (null != xmlRootDirectoryElem)
                _rootDirectory = xmlRootDirectoryElem.Value;

            // Entries are added in this order so that "name" already exists when RootDirectory is
            // substituted to produce the "root" value. "name" gets the raw Key, which is null if
            // the Key element was absent.
            this._environment = new Implementation.Environment(environment);
            this._environment.Add("name", this.Key);
            this._environment.Add("root", this.RootDirectory);
        }
        #endregion // Constructor

        #region Interface Properties

        /// <summary>
        /// Project's unique key.
        /// </summary>
        public String Key
        {
            get { return (_key); }
        }

        /// <summary>
        /// Project's user interface display name. (Using Subst)
        /// </summary>
        public String FriendlyName
        {
            get { return (_friendlyName); }
        }

        /// <summary>
        /// Project's root directory. (Using Subst)
        /// </summary>
        public String RootDirectory
        {
            // The value is expanded on every read rather than once at construction, so it always
            // reflects the environment's current contents.
            get { return (this._environment.Subst(_rootDirectory)); }
        }

        /// <summary>
        /// Project's XML configuration filename. (Using Subst)
        /// </summary>
        public String ConfigurationFilename
        {
            // The filename is substituted the same way as RootDirectory, against the environment
            // that holds "name" and "root".
            get { return (this._environment.Subst(_configurationFilename)); }
        }
        #endregion // Interface Properties
    }

    /// <summary>
    /// Adds the two core-only filenames, each read with the same optional-element rule as the base
    /// fields.
    /// </summary>
    internal class ProjectSummaryCore : ProjectSummary, IProjectSummaryCore
    {
        private readonly String _contentPacksConfigurationFilename;
        private readonly String _localConfigurationFilename;

        #region Xml Elements
        private const String XmlElementContentPacksConfigurationFilename = "ContentPacksConfigurationFilename";
        private const String XmlElementLocalConfigurationFilename = "LocalConfigurationFilename";
        #endregion // Xml Elements

        #region Constructor
        public ProjectSummaryCore(IEnvironment environment, XElement xmlElem)
            : base(environment, xmlElem)
        {
            XElement xmlContentsConfigFilenameElem =
                xmlElem.Element(XmlElementContentPacksConfigurationFilename);
            if (null != xmlContentsConfigFilenameElem)
                this._contentPacksConfigurationFilename = xmlContentsConfigFilenameElem.Value;

            XElement xmlLocalConfigFilenameElem =
                xmlElem.Element(XmlElementLocalConfigurationFilename);
            if (null != xmlLocalConfigFilenameElem)
                this._localConfigurationFilename = xmlLocalConfigFilenameElem.Value;
        }
        #endregion // Constructor

        #region Interface Properties

        /// <summary>
        /// Project's configuration filename for DLC. (Using Subst)
        /// </summary>
        public String ContentPacksConfigurationFilename
        {
            // This is expanded through the base environment, the same one that holds the "name"
            // and "root" entries.
            get { return (this._environment.Subst(_contentPacksConfigurationFilename)); }
        }

        /// <summary>
        /// Project's configuration filename for local overrides (Using Subst).
        /// </summary>
        public String LocalConfigurationFilename
        {
            // A missing LocalConfigurationFilename element leaves the raw field null, and that
            // null is what reaches Subst here.
            get { return (this._environment.Subst(_localConfigurationFilename)); }
        }
        #endregion // Interface Properties
    }

} // LORVIVIO.Configuration.Implementation namespace
