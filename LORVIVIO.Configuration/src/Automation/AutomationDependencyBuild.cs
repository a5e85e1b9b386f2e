namespace LORVIVIO.Configuration.Automation
{
    using System;
    using System.Diagnostics;
    using System.Xml.Linq;

    /// <summary>
    /// Represents a dependency on another builds successful build in the IncrediBuild Helper API, on a project, this dependency is optional.
    /// </summary>
    public class AutomationDependencyBuild : IAutomationDependencyBuild
    {
        #region Properties
        /// <summary>
        /// The maximum number of minutes from the last successful build from the dependency build before an error is triggered.
        /// </summary>
        public int CriticalLimitMinutes
        {
            get;
            private set;
        }

        /// <summary>
        /// The maximum number of minutes from the last successful build from the dependency build before a warning is triggered.
        /// </summary>
        public int WarnLimitMinutes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the web service alias in which to use when requesting information about the last successful build.
        /// </summary>
        public String WebAlias
        {
            get;
            private set;
        }
        #endregion // Properties

        /// <summary>
        /// Loads the automation dependency build data from its metadata.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="metadata"></param>
        /// <returns></returns>
        public static IAutomationDependencyBuild Load(IProject project, Metadata.Automation.AutomationDependencyBuild metadata)
        {
            // Null metadata throws; values are copied without range checks, so negative or swapped
            // limits pass through.
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata", "Automation dependency build metadata is invalid.");
            }

            return new AutomationDependencyBuild()
            {
                WebAlias = metadata.WebAlias,
                CriticalLimitMinutes = metadata.CriticalLimitMinutes,
                WarnLimitMinutes = metadata.WarnLimitMinutes
            };
        }

        /// <summary>
        /// Loads the dependency data from an XML structure.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="xmlElem"></param>
        /// <returns></returns>
        [Obsolete("Please use the metadata driven Load methods.")]
        public static IAutomationDependencyBuild Load(IProject project, XElement xmlElem)
        {
            // The Assert only fires in debug builds; the check below enforces the same rule in
            // release builds too.
            Debug.Assert(xmlElem.Name.LocalName.Equals("SuccessfulBuildDependency"), "Invalid SuccessfulBuildDependency XML element.");
            if (!xmlElem.Name.LocalName.Equals("SuccessfulBuildDependency"))
            {
                throw (new ArgumentException("Invalid Service XML element.", "xmlElem"));
            }

            AutomationDependencyBuild depConfig = new AutomationDependencyBuild();

            // Missing elements leave WebAlias null and the limits at 0.
            if (xmlElem.Element("WebAlias") != null)
                depConfig.WebAlias = xmlElem.Element("WebAlias").Value;
            if (xmlElem.Element("CriticalLimit") != null)
            {
                int parsed = -1;
                // An unparsable value such as "abc" is ignored and keeps the limit at 0; the -1
                // initialiser is overwritten by TryParse either way and never stored.
                if (Int32.TryParse(xmlElem.Element("CriticalLimit").Value, out parsed))
                    depConfig.CriticalLimitMinutes = parsed;
            }
            if (xmlElem.Element("WarnLimit") != null)
            {
                int parsed = -1;
                if (Int32.TryParse(xmlElem.Element("WarnLimit").Value, out parsed))
                    depConfig.WarnLimitMinutes = parsed;
            }

            return depConfig;
        }
    }

} // LORVIVIO.Configuration.Automation namespace
