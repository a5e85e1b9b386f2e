/*
 * Loads the installer settings from installer.xml in the project's tools config directory, turning
 * each listed application into an ApplicationInstall and each runline into an install-mode
 * Runline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration.Implementation;

namespace LORVIVIO.Configuration.Installer
{
    /// <summary>
    /// Installation configuration class.
    /// </summary>
    internal class InstallerConfig : IInstallerConfig
    {
        #region Properties
        /// <summary>
        /// Filename of this configuration object.
        /// </summary>
        public String Filename { get; private set; }
        /// <summary>
        /// Applications contained in this configuration.
        /// </summary>
        public IEnumerable<IApplicationInstall> Installs { get; private set; }
        /// <summary>
        /// Runlines contained in this configuration.
        /// </summary>
        public IEnumerable<IRunline> Runlines { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        internal InstallerConfig(IProject project)
        {
            this.Filename = Path.Combine(project.Config.ToolsConfigDirectory, "installer.xml");
            // When the file does not exist Parse is never called, so Installs and Runlines remain
            // null; load errors from an existing file propagate out of the constructor.
            if (File.Exists(this.Filename))
            {
                XDocument xmlDoc = XDocument.Load(this.Filename);
                
                this.Parse(xmlDoc);
            }
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Parse the Installer config document.
        /// </summary>
        /// <param name="doc"></param>
        private void Parse(XDocument doc)
        {
            ICollection<IApplicationInstall> installs = new List<IApplicationInstall>();
            // The XPath is absolute, so it matches only when the document root is an Installer
            // element; any other root yields empty collections rather than an error.
            var appElements = doc.Root.XPathSelectElements("/Installer/Applications/Application");
            foreach (XElement itemElem in appElements)
            {
                installs.Add(new ApplicationInstall(itemElem));
            }
            this.Installs = installs;

            ICollection<IRunline> runlines = new List<IRunline>();
            var runlineElements = doc.Root.XPathSelectElements("/Installer/Runlines/Runline");
            foreach (XElement itemElem in runlineElements)
            {
                // Every runline read here is given RunlineMode.Install.
                runlines.Add(new Runline(RunlineMode.Install, itemElem));
            }
            this.Runlines = runlines;
        }
        #endregion // Private Methods
    }
}
