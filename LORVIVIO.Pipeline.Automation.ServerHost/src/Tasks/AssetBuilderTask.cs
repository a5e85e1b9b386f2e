/*
 * Turns submitted changelists into asset build jobs. Each Update rereads the settings XML and asks
 * for submitted changelists. For each changelist it keeps the files that fall under a monitored
 * depot path, and it enqueues one job per changelist with any such files. It then records the
 * highest changelist number seen and saves the task; it saves again after each completed job. With
 * no monitored paths configured, Update does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    /// <summary>
    /// Asset builder task: makes an asset build job for every changelist submitted under its monitored
    /// locations (its settings' "Monitoring Paths", comma separated depot paths) and queues jobs submitted to it,
    /// for the asset builder workers.
    /// </summary>
    public class AssetBuilderTask : MonitoringTaskBase
    {
        #region Constants
        private static readonly String NAME = "Asset Builder";
        private static readonly String DESC = "Builds the assets of monitored changelists and of submitted jobs.";
        private static readonly String PARAM_MONITORING_PATHS = "Monitoring Paths";
        private static readonly String PARAM_NOTIFICATION_FILE = "Notification File";
        #endregion // Constants

        #region Constructor(s)
        public AssetBuilderTask(CommandOptions options)
            : base(NAME, DESC, CapabilityType.ProcessBuilder, new String[0], options)
        {
            // Loaded here so Parameters and MonitoredPaths hold the file's values before the first
            // Update.
            this.LoadSettings();
        }
        #endregion // Constructor(s)

        #region Task Methods
        public override void Update()
        {
            // Reread on every update, so edits to the XML take effect without restarting the
            // server.
            this.LoadSettings();
            if (!this.MonitoredPaths.Any())
                return;

            IEnumerable<Changelist> changelists = GetSubmittedChangelists();
            foreach (Changelist changelist in changelists)
            {
                // Each depot path is cut down to a prefix: "//depot/art/..." and "//depot/art/"
                // both become "//depot/art", which is compared without case against the start of
                // each file.
                IEnumerable<String> files = changelist.Files.Where(f => this.MonitoredPaths.Any(p =>
                    f.StartsWith(p.TrimEnd('/').Replace("/...", ""), StringComparison.OrdinalIgnoreCase))).ToList();
                if (!files.Any())
                    continue;
                AssetBuilderJob job = new AssetBuilderJob(this.Options.Branch, changelist, files, this.MonitoredPaths);
                Log.MessageCtx(LOG_CTX, "Creating asset builder job {0} for changelist {1}.", job.ID, changelist.Number);
                this.EnqueueJob(job);
            }
            // The maximum covers every returned changelist, including those that matched no file
            // and made no job.
            if (changelists.Any())
            {
                this.MaximumChangelist = changelists.Max(c => c.Number);
                this.Save();
            }
        }

        public override String GetNotificationDataFile()
        {
            // Empty when the setting is absent; otherwise the value has its environment variables
            // substituted.
            return (this.Parameters.ContainsKey(PARAM_NOTIFICATION_FILE) ?
                this.Config.Environment.Subst((String)this.Parameters[PARAM_NOTIFICATION_FILE]) : String.Empty);
        }

        public override void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            base.JobCompleted(job, jobResults);
            this.Save();
        }
        #endregion // Task Methods

        #region Private Methods
        /// <summary>
        /// Settings from the tools configuration's automation/tasks/AssetBuilderTask.xml, when there is one.
        /// </summary>
        private void LoadSettings()
        {
            // Named after the runtime type, for example <tools
            // config>/automation/tasks/AssetBuilderTask.xml.
            String filename = Path.Combine(this.Config.ToolsConfig, "automation", "tasks", String.Format("{0}.xml", this.GetType().Name));
            // Without the file, Parameters and MonitoredPaths keep whatever they held before.
            if (!File.Exists(filename))
                return;
            IDictionary<String, Object> parameters = new Dictionary<String, Object>();
            LORVIVIO.Base.Xml.Parameters.Load(filename, ref parameters);
            this.Parameters = parameters;
            if (parameters.ContainsKey(PARAM_MONITORING_PATHS))
            {
                // Entries are trimmed and blanks dropped, so "//a/..., ,//b/..." gives two paths;
                // if the key is missing, the earlier paths stay.
                this.MonitoredPaths = ((String)parameters[PARAM_MONITORING_PATHS]).Split(',')
                    .Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
            }
        }
        #endregion // Private Methods
    } // AssetBuilderTask
} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
