using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LORVIVIO.Configuration.Installer
{
    /// <summary>
    /// Application install info that contains all listed versions
    /// </summary>
    internal class ApplicationInstall : IApplicationInstall
    {

        #region Properties
        /// <summary>
        /// Name of the application we want to install
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Dictionary of application version and whether it should be installed or not
        /// </summary>
        public IDictionary<string, bool> Versions { get; private set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor that parses the application xml element specified.
        /// </summary>
        public ApplicationInstall(XElement xmlElem)
        {
            Debug.Assert(xmlElem.Name.LocalName.Equals("Application"), "Unsupported XML element for application settings.");
            // The assert only fires in debug builds; this check keeps release builds from parsing
            // a wrong element as an application.
            if (!xmlElem.Name.LocalName.Equals("Application"))
            {
                throw new ArgumentException("Unsupported XML element for application settings.");
            }
            Versions = new Dictionary<string, bool>();
            XElement name = xmlElem.Element("Name");
            if (name != null)
            {
                // Name stays null when the element has no Name child.
                Name = name.Value;
            }
            IEnumerable<XElement> versions = xmlElem.XPathSelectElements("Version");
            foreach (XElement itemElem in versions)
            {
                XElement versionIdInstallBool = itemElem.Element("Id");
                XElement installBool = itemElem.Element("Install");
                // A Version missing either its Id or its Install child is skipped silently.
                if (versionIdInstallBool != null && installBool != null)
                {
                    bool installSetting = false;
                    // An Install value that is not "true" or "false" (case-insensitive) drops the
                    // whole version entry rather than treating it as false.
                    if (Boolean.TryParse(installBool.Value, out installSetting))
                    {
                        // A repeated version Id throws from Dictionary.Add and aborts parsing of
                        // this application.
                        Versions.Add(versionIdInstallBool.Value, installSetting);
                    }
                }
            }
        }
        #endregion
    }
}
