/*
 * Reads one tools branch Item element into a name, descriptive text and a root directory, and
 * derives the standard tool folders and installer scripts from that root. The constructor throws
 * ConfigurationException when the type attribute or a required element is wrong or missing, so a
 * constructed branch has a name, friendly name and absolute root. Import then publishes the root,
 * bin and config folders and the branch name into an environment.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.Base;
using System.IO;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Class that represents a title's tools branch.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Tools Branch: {Name} (Project: {Config.Project.Name})")]
    internal class ToolsBranch : ConfigBase, IToolsBranch, ICanImportEnvironment
    {
        #region Private Constants
        private const string XmlElemToolsBranchItem = "Item";
        private const string XmlAttrToolsBranchItemType = "type";
        private const string XmlAttrToolsBranchItemTypeValue = "ToolsBranch";
        private const string XmlElemToolsBranchItemName = "Name";
        private const string XmlElemToolsBranchItemFriendlyName = "FriendlyName";
        private const string XmlElemToolsBranchItemDescription = "Description";
        private const string XmlElemToolsBranchItemRootDirectory = "RootDirectory";
        #endregion // Private Constants

        #region Properties

        /// <summary>
        /// Reference to top-level configuration object.
        /// </summary>
        public IConfig Config { get; private set; }

        /// <summary>
        /// Name.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Friendly name.
        /// </summary>
        public String FriendlyName { get; private set; }

        /// <summary>
        /// Description.
        /// </summary>
        public String Description { get; private set; }

        /// <summary>
        /// Root directory.
        /// </summary>
        public String ToolsRootDirectory { get; private set; }

        /// <summary>
        /// Tools bin directory.
        /// </summary>
        public String ToolsBinDirectory { get; private set; }

        /// <summary>
        /// Tools config directory.
        /// </summary>
        public String ToolsConfigDirectory { get; private set; }

        /// <summary>
        /// Tools logs directory.
        /// </summary>
        public String ToolsLogsDirectory { get; private set; }

        /// <summary>
        /// Tools installer.
        /// </summary>
        public String ToolsInstaller { get; private set; }

        /// <summary>
        /// Tools quick installer
        /// </summary>
        public String ToolsQuickInstaller { get; private set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Load tools branch definition from its XML element.
        /// </summary>
        /// <param name="config">Top-level configuration object.</param>
        /// <param name="xmlBranchElem">XmlElement with tools branch settings</param>
        internal ToolsBranch(IConfig config, XElement xmlBranchElem)
        {
            // The config is stored before the XML checks, but any failed check below throws, so no
            // partly built branch is returned.
            if (null == config)
                throw new ArgumentNullException("config");

            this.Config = config;
            // These asserts run only in debug builds; release builds rely on the explicit checks
            // below.
            System.Diagnostics.Debug.Assert(xmlBranchElem.Name.LocalName.Equals(XmlElemToolsBranchItem),
                "Invalid root node for ToolsBranch.");
            System.Diagnostics.Debug.Assert(null != xmlBranchElem.Attributes(XmlAttrToolsBranchItemType),
                "Invalid ToolsBranch item.  Type incorrect.");

            // Check we have the correct XML data.
            String type = ReadAttribute<String>(xmlBranchElem, XmlAttrToolsBranchItemType);
            // The comparison is ordinal and case-sensitive, so only the exact value "ToolsBranch"
            // is accepted.
            if (!type.Equals(XmlAttrToolsBranchItemTypeValue))
            {
                throw (new ConfigurationException(String.Format(
                    "Invalid ToolsBranch; incorrect type attribute.")));
            }

            // Name, FriendlyName and RootDirectory are required; each missing one throws, and the
            // first missing element in this order decides the message.
            if (null != xmlBranchElem.Element(XmlElemToolsBranchItemName))
                this.Name = xmlBranchElem.Element(XmlElemToolsBranchItemName).Value;
            else
            {
                throw (new ConfigurationException(String.Format(
                    "Invalid ToolsBranch; no Name element.")));
            }

            if (null != xmlBranchElem.Element(XmlElemToolsBranchItemFriendlyName))
                this.FriendlyName = xmlBranchElem.Element(XmlElemToolsBranchItemFriendlyName).Value;
            else
            {
                throw (new ConfigurationException(String.Format(
                    "Invalid ToolsBranch; no FriendlyName element.")));
            }

            // Path.GetFullPath makes the root absolute, resolving a relative value against the
            // process's current directory, so every path derived below is absolute too.
            if (null != xmlBranchElem.Element(XmlElemToolsBranchItemRootDirectory))
                this.ToolsRootDirectory = Path.GetFullPath(xmlBranchElem.Element(XmlElemToolsBranchItemRootDirectory).Value);
            else
            {
                throw (new ConfigurationException(String.Format(
                    "Invalid ToolsBranch; no RootDirectory element.")));
            }

            // Description is the only optional element; its absence gives an empty string rather
            // than null.
            if (null != xmlBranchElem.Element(XmlElemToolsBranchItemDescription))
                this.Description = xmlBranchElem.Element(XmlElemToolsBranchItemDescription).Value;
            else
                this.Description = String.Empty;

            // These depend on the root set above. For a root of x:\tools they give x:\tools\bin,
            // x:\tools\etc, x:\tools\logs, x:\tools\install.bat and x:\tools\quick_install.bat.
            this.ToolsBinDirectory = Path.GetFullPath(Path.Combine(this.ToolsRootDirectory, "bin"));
            this.ToolsConfigDirectory = Path.GetFullPath(Path.Combine(this.ToolsRootDirectory, "etc"));
            this.ToolsLogsDirectory = Path.GetFullPath(Path.Combine(this.ToolsRootDirectory, "logs"));
            this.ToolsInstaller = Path.GetFullPath(Path.Combine(this.ToolsRootDirectory, "install.bat"));
            this.ToolsQuickInstaller = Path.GetFullPath(Path.Combine(this.ToolsRootDirectory, "quick_install.bat"));
        }
        #endregion // Constructor(s)

        #region IImportable Implementation
        public void Import(IEnvironment environment)
        {
            // Only four values are exported; the logs folder and installer paths are not added to
            // the environment by this import.
            environment.Add("toolsroot", this.ToolsRootDirectory);
            environment.Add("toolsbin", this.ToolsBinDirectory);
            environment.Add("toolsconfig", this.ToolsConfigDirectory);
            environment.Add("toolsbranch", this.Name);
        }
        #endregion // IImportable Implementation
    }
}
