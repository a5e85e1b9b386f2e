/*
 * Reads a project's portal.xml once into a set of settings and builds the web addresses of the
 * tools portal from them. Load takes the file from the given project path or, when that is null,
 * from the project's tools config directory. It fills the scalar settings from child elements and
 * turns each Item under the four list elements into a small value object. Every Uri method starts
 * from the Host read at load and adds relative paths to it, each calling a shorter one: project
 * address, then automation address, then per-alias address. No shown code sets the properties
 * after Load.
 */
namespace LORVIVIO.Configuration.Portal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Tools portal configuration of a project, read from portal.xml (in the given project path,
    /// else the tools config directory).  Portal addresses are built on its Host and RouteName.
    /// </summary>
    internal class PortalConfig : IPortalConfig
    {
        #region Properties
        public string Name { get; private set; }
        public string ShortName { get; private set; }
        public string RouteName { get; private set; }
        public string LogoPath { get; private set; }
        public string IconPath { get; private set; }
        public int UpdateInterval { get; private set; }
        public IEnumerable<IPortalBugstarConfig> BugstarConfigs { get; private set; }
        public IEnumerable<IPortalStatisticServerConfig> StatisticServers { get; private set; }
        public IEnumerable<IPortalShortcutMenuItemConfig> ShortcutMenuItems { get; private set; }
        public IEnumerable<IPortalExternalLinkConfig> ExternalLinks { get; private set; }

        /// <summary>
        /// Portal web host.
        /// </summary>
        private Uri Host { get; set; }
        #endregion // Properties

        #region Static Controller Methods
        /// <summary>
        /// Load the portal configuration; a missing file throws ConfigurationException.
        /// </summary>
        public static IPortalConfig Load(IProject project, string projectPath = null)
        {
            // The given path is never combined with the tools config directory, so when
            // projectPath is passed it must itself hold portal.xml.
            string filename = Path.Combine(projectPath ?? project.Config.ToolsConfigDirectory, "portal.xml");
            // Checked up front so a missing file gives a ConfigurationException that carries the
            // path, rather than the file error XDocument.Load would raise.
            if (!File.Exists(filename))
                throw new ConfigurationException("Portal configuration file does not exist.") { Filename = filename };

            XElement root = XDocument.Load(filename).Root;
            PortalConfig config = new PortalConfig();
            // new Uri throws UriFormatException for text that is not an absolute address, so Host
            // must be written in full, scheme included.
            config.Host = new Uri((string)root.ElementChecked("Host"));
            // The explicit string cast yields null for an absent element, so Name and the other
            // optional values stay null instead of throwing.
            config.Name = (string)root.Element("Name");
            // ShortName falls back to Name; with neither element present both are null.
            config.ShortName = (string)root.Element("ShortName") ?? config.Name;
            config.RouteName = (string)root.ElementChecked("RouteName");
            config.LogoPath = (string)root.Element("LogoPath");
            config.IconPath = (string)root.Element("IconPath");
            // A missing UpdateInterval gives 0; present but non-numeric text makes the cast throw
            // FormatException.
            config.UpdateInterval = (int?)root.Element("UpdateInterval") ?? 0;
            // Each list is materialised with ToList so parse errors surface inside Load rather
            // than when a caller first enumerates, and repeated enumeration does not rebuild the
            // objects.
            config.BugstarConfigs = Items(root, "BugstarConfigs").Select(e => new PortalBugstarConfig((string)e.Element("BugstarID"))).ToList();
            config.StatisticServers = Items(root, "StatisticServers").Select(e => new PortalStatisticServerConfig((string)e.Element("Name"), new Uri((string)e.ElementChecked("WebHost")))).ToList();
            // Guid.Parse throws FormatException on a malformed Guid, which aborts the whole load.
            config.ShortcutMenuItems = Items(root, "ShortcutMenuItems").Select(e => new PortalShortcutMenuItemConfig(Guid.Parse((string)e.ElementChecked("Guid")), (string)e.Element("Name"))).ToList();
            config.ExternalLinks = Items(root, "ExternalLinks").Select(e => new PortalExternalLinkConfig((string)e.Element("Name"), new Uri((string)e.ElementChecked("URI")))).ToList();
            return (config);
        }
        #endregion // Static Controller Methods

        #region Portal Uri Methods
        public Uri GetPortalUri()
        {
            return (this.Host);
        }

        public Uri GetPortalProjectUri()
        {
            return (new Uri(this.Host, this.RouteName + "/"));
        }

        public Uri GetPortalAutomationUri()
        {
            return (new Uri(GetPortalProjectUri(), "automation/"));
        }

        public Uri GetPortalAutomationUri(String webAlias)
        {
            // The alias is percent-escaped and given a trailing slash so child paths nest under
            // it: alias build x gives .../proj/automation/build%20x/.
            return (new Uri(GetPortalAutomationUri(), Uri.EscapeDataString(webAlias) + "/"));
        }

        public Uri GetPortalAutomationUri(String webAlias, Guid jobId)
        {
            // No trailing slash, so the address ends at the job id: .../automation/build%20x/
            // followed by the job guid.
            return (new Uri(GetPortalAutomationUri(webAlias), jobId.ToString()));
        }

        public Uri GetPortalAutomationStatusUri(String webAlias)
        {
            return (new Uri(GetPortalAutomationUri(webAlias), "status"));
        }

        public Uri GetPortalAutomationMonitorUri(String webAlias)
        {
            return (new Uri(GetPortalAutomationUri(webAlias), "monitor"));
        }

        public Uri GetPortalAutomationMonitorStatusServerUri()
        {
            // Unlike the per-alias monitor, this path sits directly under automation:
            // .../proj/automation/monitor/status.
            return (new Uri(GetPortalAutomationUri(), "monitor/status"));
        }

        public Uri GetPortalAutomationMatrixUri(String webAlias)
        {
            return (new Uri(GetPortalAutomationUri(webAlias), "matrix"));
        }

        public Uri GetPortalAutomationAdminActionServerUri(String webAlias)
        {
            return (new Uri(GetPortalAutomationUri(webAlias), "admin"));
        }

        public Uri GetPortalGameBuildVersionsUri()
        {
            return (new Uri(GetPortalProjectUri(), "versions/game"));
        }

        public Uri GetPortalToolsVersionsUri()
        {
            return (new Uri(GetPortalProjectUri(), "versions/tools"));
        }

        public Uri GetPortalUlogUri()
        {
            return (new Uri(GetPortalAutomationUri(), "log/"));
        }

        public Uri GetPortalUlogUri(String serverHost, Guid jobId, bool errorsOnly = false)
        {
            // With serverHost srv1 and errorsOnly true the segment is srv1/, the job guid, then
            // /view?errorsOnly=true, resolved under .../proj/automation/log/. The query is added
            // only when errorsOnly is set.
            String segment = String.Format("{0}/{1}/view{2}", Uri.EscapeDataString(serverHost), jobId, errorsOnly ? "?errorsOnly=true" : String.Empty);
            return (new Uri(GetPortalUlogUri(), segment));
        }

        public Uri GetPortalUlogDownloadUri()
        {
            return (new Uri(GetPortalAutomationUri(), "log/download/"));
        }

        public Uri GetPortalUlogDownloadUri(String serverHost, Guid jobId)
        {
            // For serverHost srv1 this resolves to .../proj/automation/log/download/srv1/, the job
            // guid, then /job.ulog.
            return (new Uri(GetPortalUlogDownloadUri(), String.Format("{0}/{1}/job.ulog", Uri.EscapeDataString(serverHost), jobId)));
        }
        #endregion // Portal Uri Methods

        #region Private Methods
        /// <summary>
        /// The Item children of a list element; none when the list is absent.
        /// </summary>
        private static IEnumerable<XElement> Items(XElement root, string listName)
        {
            XElement list = root.Element(listName);
            // Only children named Item count, and other child elements of the list are ignored. An
            // absent list yields no items instead of an error.
            return (null == list ? Enumerable.Empty<XElement>() : list.Elements("Item"));
        }
        #endregion // Private Methods
    } // PortalConfig

    /// <summary>
    /// Bugstar project of the portal.
    /// </summary>
    internal class PortalBugstarConfig : IPortalBugstarConfig
    {
        public PortalBugstarConfig(string bugstarId) { this.BugstarID = bugstarId; }
        public string BugstarID { get; private set; }
    } // PortalBugstarConfig

    /// <summary>
    /// Statistics server shown by the portal.
    /// </summary>
    internal class PortalStatisticServerConfig : IPortalStatisticServerConfig
    {
        public PortalStatisticServerConfig(string name, Uri webHost) { this.Name = name; this.WebHost = webHost; }
        public string Name { get; private set; }
        public Uri WebHost { get; private set; }
    } // PortalStatisticServerConfig

    /// <summary>
    /// Shortcut menu item of the portal.
    /// </summary>
    internal class PortalShortcutMenuItemConfig : IPortalShortcutMenuItemConfig
    {
        public PortalShortcutMenuItemConfig(Guid guid, string name) { this.Guid = guid; this.Name = name; }
        public Guid Guid { get; private set; }
        public string Name { get; private set; }
    } // PortalShortcutMenuItemConfig

    /// <summary>
    /// External link of the portal.
    /// </summary>
    internal class PortalExternalLinkConfig : IPortalExternalLinkConfig
    {
        public PortalExternalLinkConfig(string name, Uri uri) { this.Name = name; this.URI = uri; }
        public string Name { get; private set; }
        public Uri URI { get; private set; }
    } // PortalExternalLinkConfig
} // LORVIVIO.Configuration.Portal
