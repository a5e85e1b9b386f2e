using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Tasks
{
    /// <summary>
    /// A task that watches source-control locations and makes jobs from the changelists submitted under them.
    /// </summary>
    public abstract class MonitoringTaskBase : TaskBase, IMonitoringTask
    {
        #region Properties
        /// <summary>
        /// Depot paths the task monitors.
        /// </summary>
        public IEnumerable<String> MonitoredPaths { get; protected set; }

        /// <summary>
        /// Changelist the task has processed up to.
        /// </summary>
        public UInt32 CurrentChangelist { get; protected set; }

        /// <summary>
        /// Highest changelist seen under the monitored paths.
        /// </summary>
        public UInt32 MaximumChangelist { get; set; }

        /// <summary>
        /// Source-control connection of the task's project.
        /// </summary>
        protected P4 P4
        {
            get
            {
                if (null == m_P4)
                    m_P4 = this.Config.Project.SCMConnect();
                return (m_P4);
            }
        }
        private P4 m_P4;
        #endregion // Properties

        #region Constructor(s)
        public MonitoringTaskBase(String name, String description, CapabilityType role, IEnumerable<String> locations, CommandOptions options)
            : base(name, description, role, options)
        {
            this.MonitoredPaths = new List<String>(locations ?? Enumerable.Empty<String>());
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public override TaskStatus Status()
        {
            return (new MonitoringTaskStatus(this));
        }
        #endregion // Controller Methods

        #region Protected Methods
        /// <summary>
        /// Changelists submitted under the monitored paths after the maximum changelist seen, newest first
        /// (as <c>p4 changes</c> lists them).
        /// </summary>
        protected IEnumerable<Changelist> GetSubmittedChangelists()
        {
            List<Changelist> changelists = new List<Changelist>();
            if (!this.MonitoredPaths.Any() || null == this.P4)
                return (changelists);

            this.CurrentChangelist = this.MaximumChangelist;
            foreach (String path in this.MonitoredPaths)
            {
                // A path may already name everything under it ("//depot/dir/...").
                String root = path.EndsWith("/...") ? path.Substring(0, path.Length - 4) : path.TrimEnd('/');
                String spec = String.Format("{0}/...@>{1}", root, this.MaximumChangelist);
                if (0 == this.MaximumChangelist)
                    spec = String.Format("{0}/...", root);
                P4API.P4RecordSet records = this.P4.Run("changes", "-s", "submitted", spec);
                foreach (P4API.P4Record record in records)
                {
                    int number = int.Parse(record["change"]);
                    if (number > this.MaximumChangelist && !changelists.Any(c => c.Number == number))
                        changelists.Add(new Changelist(this.P4, number));
                }
            }
            return (changelists.OrderByDescending(c => c.Number).ToList());
        }
        #endregion // Protected Methods
    } // MonitoringTaskBase
} // LORVIVIO.Pipeline.Automation.Common.Tasks namespace
