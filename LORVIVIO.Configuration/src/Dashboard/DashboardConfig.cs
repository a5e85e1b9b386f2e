/*
 * Builds dashboard web addresses from a small XML file. Load picks a directory and a
 * branch-specific file name, LoadXML parses the host and optional admin action into an immutable
 * config, and each Get method formats a URI by string concatenation onto the stored host, with the
 * job overloads extending the base log and download URIs.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace LORVIVIO.Configuration.Dashboard
{
    internal class DashboardConfig : IDashboardConfig
    {
        private Uri _host;
        private string _automationAdminAction;

        public DashboardConfig(Uri host, string automationAdminAction)
        {
            _host = host;
            _automationAdminAction = automationAdminAction;
        }

        /// <summary>
        /// A non-null projectPath replaces the project's tools config directory as the folder read.
        /// </summary>
        public static IDashboardConfig Load(IProject project, IConfig configuration, string projectPath = null)
        {
            string configDir = string.Empty;
            if (projectPath != null)
            {
                configDir = projectPath;
            }
            else
            {
                configDir = project.Config.ToolsConfigDirectory;
            }

            string filename = "dashboard.xml";
            IToolsBranch branch = configuration.CurrentToolsBranch;
            // Branch names match case-insensitively: "Trunk" picks dashboard_trunk.xml, "RC" picks
            // dashboard_rc.xml, and any other branch gets dashboard.xml.
            if (String.Equals(branch.Name, "trunk", StringComparison.OrdinalIgnoreCase))
            {
                filename = "dashboard_trunk.xml";
            }
            else if (String.Equals(branch.Name, "rc", StringComparison.OrdinalIgnoreCase))
            {
                filename = "dashboard_rc.xml";
            }
            string dashboardFilename = Path.Combine(configDir, filename);
            return (LoadXML(project, dashboardFilename));
        }

        public static IDashboardConfig LoadXML(IProject project, string filename)
        {
            XDocument xmlDoc = XDocument.Load(filename);
            // Host is required: if the element is absent, reading Value on the null element
            // throws, and a relative value fails in the Uri constructor.
            Uri host = new Uri(xmlDoc.Root.Element("Host").Value);

            string automationAdminAction = string.Empty;
            XElement automationAdminActionName = xmlDoc.Root.Element("AutomationAdminAction");
            if (automationAdminActionName != null)
            {
                automationAdminAction = automationAdminActionName.Value;
            }

            return new DashboardConfig(host, automationAdminAction);
        }

        public Uri GetDashboardProjectUri()
        {

            // Everything later appended to this URI lands in the fragment after "#".
            return new Uri(string.Format("{0}/#", this._host));
        }

        public Uri GetDashboardAutomationAdminActionServerUri(string webAlias)
        {
            if (webAlias == null)
            {
                throw new System.ArgumentNullException("webAlias");
            }
            // Action "agents" and alias "w1" give ".../#/agents/w1"; an empty action leaves two
            // adjacent slashes.
            return new Uri(string.Format("{0}/{1}/{2}", this.GetDashboardProjectUri(), this._automationAdminAction, webAlias));
        }

        public Uri GetDashboardUlogUri()
        {
            return new Uri(string.Format("{0}#/automation/log/", this._host));
        }

        public Uri GetDashboardUlogUri(string serverHost, Guid jobId, bool errorsOnly = false)
        {
            // The Guid uses its default hyphenated form.
            string uriSegment = string.Format("{0}/{1}/view", serverHost, jobId);
            return new Uri(this.GetDashboardUlogUri().ToString() + uriSegment);
        }

        public Uri GetDashboardUlogDownloadUri()
        {
            // No slash is inserted before "api", so this relies on the host's string form ending
            // in one.
            return new Uri(string.Format("{0}api/automation/files/download/", this._host));
        }
        public Uri GetDashboardUlogDownloadUri(string serverHost, Guid jobId)
        {
            string uriSegment = string.Format("{0}/{1}/job.ulog", serverHost, jobId);
            return new Uri(string.Format("{0}{1}", this.GetDashboardUlogDownloadUri(), uriSegment));
        }
    }
}
