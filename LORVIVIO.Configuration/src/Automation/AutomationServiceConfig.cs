/*
 * Builds one automation service's read-only settings from its metadata item: Load resolves the
 * studio by name among the project's studios, expands the icon and client-config paths through the
 * project environment, and creates the console settings. The views are created last, each given
 * the finished config. The two URL methods build dashboard addresses from DashboardUrl, ServerHost
 * and a job id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Configuration.Automation
{

    /// <summary>
    /// One automation service, built from its AutomationServices.meta item.
    /// </summary>
    internal class AutomationServiceConfig : IAutomationServiceConfig
    {
        #region Properties
        public string ServiceType { get; private set; }
        public IStudio Studio { get; private set; }
        public string FriendlyName { get; private set; }
        public bool Visible { get; private set; }
        public string ServerHost { get; private set; }
        public bool DBPollingDisabled { get; private set; }
        public IEnumerable<IAutomationServiceViewConfig> Views { get; private set; }
        public IAutomationConsoleConfig Console { get; private set; }
        public IDictionary<string, Guid> TaskIds { get; private set; }
        public IDictionary<string, bool> DownloadOptions { get; private set; }
        public BitmapSource Icon { get; private set; }
        public string AutomationClientConfig { get; private set; }
        public string DashboardUrl { get; private set; }
        #endregion // Properties

        #region Static Controller Methods
        /// <summary>
        /// Create from metadata.  The studio is looked up by name in the project's tools config;
        /// the icon and client config paths are expanded through the project environment (a
        /// missing icon file gives no icon).
        /// </summary>
        public static IAutomationServiceConfig Load(IProject project, Metadata.Automation.AutomationServiceConfig metadata, String dashboardUrl)
        {
            // Only metadata is checked here; a null project throws NullReferenceException when its
            // Config is read below.
            if (metadata == null)
                throw new ArgumentNullException("metadata", "Automation service metadata is invalid.");

            // Studio is null when no studio name matches; String.Equals is ordinal and
            // case-sensitive. TaskIds and DownloadOptions hold the same dictionary objects as the
            // metadata.
            AutomationServiceConfig config = new AutomationServiceConfig()
            {
                ServiceType = metadata.ServiceType,
                Studio = project.Config.Studios.FirstOrDefault(s => String.Equals(s.Name, metadata.Studio)),
                FriendlyName = metadata.FriendlyName,
                Visible = metadata.Visible,
                ServerHost = metadata.ServerHost,
                DBPollingDisabled = metadata.DBPollingDisabled,
                TaskIds = metadata.TaskIds,
                DownloadOptions = metadata.DownloadOptions,
                AutomationClientConfig = project.Environment.Subst(metadata.AutomationClientConfig),
                DashboardUrl = dashboardUrl,
                Console = new AutomationConsoleConfig(metadata.ConsoleBranchName, metadata.ConsoleArguments)
            };
            // If the expanded path does not exist, Icon stays null.
            String iconPath = project.Environment.Subst(metadata.Icon);
            if (File.Exists(iconPath))
            {
                // GetFullPath turns a relative path into an absolute one, because new Uri(string)
                // throws on a relative path.
                BitmapImage icon = new BitmapImage(new Uri(Path.GetFullPath(iconPath)));
                // A frozen bitmap is read-only and can be used from threads other than the one
                // that created it.
                icon.Freeze();
                config.Icon = icon;
            }
            // Views must come after the other properties because each view receives this config;
            // ToList creates the views once instead of on every enumeration.
            config.Views = metadata.Views.Select(v => new AutomationServiceViewConfig(project, config, v)).ToList();
            return (config);
        }
        #endregion // Static Controller Methods

        #region Methods
        /// <summary>
        /// Dashboard address of a job's log.
        /// </summary>
        public string GetDashboardViewLogUrl(Guid jobId)
        {
            // Nothing is inserted between DashboardUrl and "#/automation", so any separator must
            // already end DashboardUrl; the result is DashboardUrl + "#/automation/log/" + host +
            // "/" + job id + "/view".
            return (String.Format("{0}#/automation/log/{1}/{2}/view", this.DashboardUrl, this.ServerHost, jobId));
        }

        /// <summary>
        /// Dashboard download address of a job's log file.
        /// </summary>
        public string GetDashboardDownloadLogUrl(Guid jobId, string logFilename = "job.ulog")
        {
            // The Guid is written in its default hyphenated form, and logFilename defaults to
            // "job.ulog", e.g. ".../{host}/{jobId}/job.ulog".
            return (String.Format("{0}api/automation/files/download/{1}/{2}/{3}", this.DashboardUrl, this.ServerHost, jobId, logFilename));
        }
        #endregion // Methods
    } // AutomationServiceConfig

    /// <summary>
    /// Console settings of an automation service.
    /// </summary>
    internal class AutomationConsoleConfig : IAutomationConsoleConfig
    {
        /// <summary>
        /// Both values are stored as given, including null.
        /// </summary>
        public AutomationConsoleConfig(string branchName, string arguments)
        {
            this.BranchName = branchName;
            this.Arguments = arguments;
        }

        public string BranchName { get; private set; }
        public string Arguments { get; private set; }
    } // AutomationConsoleConfig
} // LORVIVIO.Configuration.Automation namespace
