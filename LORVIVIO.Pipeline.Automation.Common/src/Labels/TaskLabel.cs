/*
 * Holds the settings of one label and moves the label forward when a task's job finishes. SetLabel
 * checks, in order, the job's state, the permitted host, that the job's highest changelist is
 * newer than the one last set, and that no earlier job of the task is still pending or assigned.
 * Only after all of these pass does it tag the configured paths and remember the changelist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Labels
{
    /// <summary>
    /// A source-control label a task moves to the changelist of its jobs once they reach a state.
    /// </summary>
    public class TaskLabel
    {
        public String Name { get; private set; }
        public String PermittedHost { get; private set; }
        public bool LabelAllMonitoredPaths { get; private set; }
        public IEnumerable<String> AdditionalPaths { get; private set; }
        public JobState JobStateToTriggerLabel { get; private set; }
        public bool SetView { get; private set; }
        /// <summary>
        /// Changelist the label was last set to.
        /// </summary>
        public uint Changelist { get; private set; }

        public TaskLabel(P4 p4, ILog log, String name, String permittedHost, bool labelAllMonitoredPaths, IEnumerable<String> additionalPaths,
            JobState jobStateToTriggerLabel, bool setView, uint changelist)
        {
            this.Name = name;
            this.PermittedHost = permittedHost;
            this.LabelAllMonitoredPaths = labelAllMonitoredPaths;
            // Blank entries are dropped here, so they never become empty tag paths.
            this.AdditionalPaths = additionalPaths.Where(p => !String.IsNullOrWhiteSpace(p)).ToList();
            this.JobStateToTriggerLabel = jobStateToTriggerLabel;
            this.SetView = setView;
            this.Changelist = changelist;
        }

        /// <summary>
        /// Tag the label's paths at the finished job's changelist, when the job is in the triggering state, the
        /// host may set it and no older job of the task is still outstanding.
        /// </summary>
        public void SetLabel(CommandOptions options, ILog log, IJob finishedJob, IEnumerable<IJob> jobs, CapabilityType role)
        {
            if (finishedJob.State != this.JobStateToTriggerLabel)
                return;
            if (!String.IsNullOrEmpty(this.PermittedHost) &&
                !String.Equals(this.PermittedHost, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                log.Message("Label {0} may only be set from {1}.", this.Name, this.PermittedHost);
                return;
            }
            // A trigger with no changelists yields 0, which stops the label. Example: with the
            // label last set at 100, a trigger holding 98 and 105 gives 105, so the label moves; a
            // trigger holding only 100 does not move it.
            uint changelist = TriggerHelper.ChangelistNumbers(finishedJob.Trigger).DefaultIfEmpty(0u).Max();
            if (0 == changelist || changelist <= this.Changelist)
                return;
            // Only jobs created before the finished one count, and the finished job itself is
            // excluded by its ID.
            bool olderOutstanding = jobs.Any(j => j.ID != finishedJob.ID && j.CreatedAt < finishedJob.CreatedAt &&
                (j.State == JobState.Pending || j.State == JobState.Assigned));
            if (olderOutstanding)
            {
                log.Message("Label {0} not moved to {1}: older jobs are outstanding.", this.Name, changelist);
                return;
            }

            List<String> paths = new List<String>(this.AdditionalPaths);
            if (this.LabelAllMonitoredPaths && finishedJob.Trigger is IChangelistTrigger)
                paths.AddRange(((IChangelistTrigger)finishedJob.Trigger).MonitoredPaths);
            if (!paths.Any())
                return;
            using (P4 p4 = options.CoreProject.SCMConnect())
            {
                if (null == p4)
                    return;
                List<String> args = new List<String> { "-l", this.Name };
                // Each path becomes a whole-tree revision spec at the changelist. Example:
                // "//depot/a/..." and "//depot/b/" both lose their tail and become
                // "//depot/a/...@105" and "//depot/b/...@105".
                args.AddRange(paths.Select(p => String.Format("{0}/...@{1}", p.TrimEnd('/').Replace("/...", ""), changelist)));
                p4.Run("tag", args.ToArray());
            }
            // Recorded only after the tag command has run, so a missing connection leaves both the
            // label and its stored changelist unchanged.
            this.Changelist = changelist;
            log.Message("Label {0} set to changelist {1}.", this.Name, changelist);
        }
    } // TaskLabel
} // LORVIVIO.Pipeline.Automation.Common.Labels namespace
