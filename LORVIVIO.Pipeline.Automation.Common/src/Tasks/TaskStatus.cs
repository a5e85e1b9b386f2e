/*
 * Captures a task's name, description, role, state, jobs and job results into a serialisable
 * snapshot for monitoring. The job and result sequences are copied into arrays at construction, so
 * later additions to or removals from the task's collections do not change the snapshot.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Pipeline.Automation.Common.Jobs;

namespace LORVIVIO.Pipeline.Automation.Common.Tasks
{
    /// <summary>
    /// Snapshot of a task for monitoring: its name, role, state, jobs and job results.
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType("KnownTypes")]
    public class TaskStatus
    {
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public CapabilityType Role { get; set; }

        [DataMember]
        public TaskState State { get; set; }

        [DataMember]
        public IJob[] Jobs { get; set; }

        [DataMember]
        public IJobResult[] JobResults { get; set; }

        public TaskStatus(ITask task)
        {
            this.Name = task.Name;
            this.Description = task.Description;
            this.Role = task.Role;
            this.State = task.TaskState;
            this.Jobs = task.Jobs.ToArray();
            this.JobResults = task.JobResults.ToArray();
        }

        /// <summary>
        /// The KnownType attribute names this method, and the serializer looks it up by reflection,
        /// so it must stay static, parameterless and return IEnumerable&lt;Type&gt;. It appends
        /// MonitoringTaskStatus and TimedTaskStatus to Job's known types, which lets the serializer
        /// accept them where a TaskStatus is declared.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Type> KnownTypes()
        {
            return (Job.KnownTypes().Concat(new Type[] { typeof(MonitoringTaskStatus), typeof(TimedTaskStatus) }));
        }
    } // TaskStatus
} // LORVIVIO.Pipeline.Automation.Common.Tasks namespace
