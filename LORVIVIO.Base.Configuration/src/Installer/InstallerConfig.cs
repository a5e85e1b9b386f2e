/*
 * Reads installer.xml from the project's tools configuration directory and exposes its application
 * installs and runlines. The constructor builds the path and parses the file only if it exists.
 * When the file is missing, Installs and Runlines stay null. Parse collects each Application
 * element into an ApplicationInstall and each Runline element into a Runline in install mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LORVIVIO.Base.Configuration.Installer
{
    /// <summary>
    /// Interface for installer.xml configuration
    /// </summary>
    internal class InstallerConfig : IInstallerConfig
    {

        #region Properties

        /// <summary>
        /// Filename for installer.xml configuration
        /// </summary>
        public String Filename { get; private set; }

        /// <summary>
        /// Application installs
        /// </summary>
        public IEnumerable<IApplicationInstall> Installs { get; private set; }

        /// <summary>
        /// Runlines
        /// </summary>
        public IEnumerable<IRunline> Runlines { get; private set; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor; for a project.
        /// </summary>
        /// <param name="project"></param>
        internal InstallerConfig(IProject project)
        {
            // Filename is set even when the file is missing.
            this.Filename = Path.Combine(project.Config.ToolsConfig, "installer.xml");
            if (File.Exists(this.Filename))
            {
                // Malformed XML makes Load throw, and the exception leaves the constructor.
                XDocument doc = XDocument.Load(this.Filename);
                Parse(doc);
            }
        }

        #endregion // Constructor(s)

        #region Private Methods

        /// <summary>
        /// Parse the configuration document data.
        /// </summary>
        /// <param name="doc"></param>
        private void Parse(XDocument doc)
        {
            ICollection<IApplicationInstall> installs = new List<IApplicationInstall>();
            // The XPath is absolute, so a root other than Installer gives an empty collection.
            IEnumerable<XElement> nodes = doc.Root.XPathSelectElements("/Installer/Applications/Application");
            foreach (XElement node in nodes)
            {
                installs.Add(new ApplicationInstall(node));
            }
            this.Installs = installs;

            ICollection<IRunline> runlines = new List<IRunline>();
            IEnumerable<XElement> runlineNodes = doc.Root.XPathSelectElements("/Installer/Runlines/Runline");
            foreach (XElement node in runlineNodes)
            {
                // Every runline is tagged RunlineMode.Install, whatever its element holds.
                runlines.Add(new Runline(RunlineMode.Install, node));
            }
            this.Runlines = runlines;
        }

        #endregion // Private Methods
    }

} // LORVIVIO.Base.Configuration.Installer namespace
