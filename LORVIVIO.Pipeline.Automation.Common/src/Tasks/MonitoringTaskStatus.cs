/*
 * Builds a data-contract snapshot of a monitoring task: the base status plus the monitored paths
 * and the current and maximum changelist read at construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Common.Tasks
{
    /// <summary>
    /// Monitoring task status.
    /// </summary>
    [DataContract(Namespace = "")]
    public class MonitoringTaskStatus : TaskStatus
    {
        [DataMember]
        public IEnumerable<String> MonitoredPaths { get; set; }

        [DataMember]
        public UInt32 CurrentChangelist { get; set; }
        
        [DataMember]
        public UInt32 MaximumChangelist { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="task"></param>
        public MonitoringTaskStatus(MonitoringTaskBase task)
            : base(task)
        {
            // Copies the paths into a new list, so later changes to the task's collection do not
            // alter this status.
            MonitoredPaths = new List<String>(task.MonitoredPaths);
            CurrentChangelist = task.CurrentChangelist;
            MaximumChangelist = task.MaximumChangelist;
        }
    }

} // LORVIVIO.Pipeline.Automation.Common.Tasks namespace
