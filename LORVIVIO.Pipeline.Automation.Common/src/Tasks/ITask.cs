using System;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common.Jobs;

namespace LORVIVIO.Pipeline.Automation.Common.Tasks
{
    /// <summary>
    /// State of a server task.
    /// </summary>
    public enum TaskState
    {
        Unknown,
        Active,
        Inactive,
    }

    /// <summary>
    /// Priority of a server task (the order in which workers are offered its jobs).
    /// </summary>
    public enum TaskPriority
    {
        Low,
        Normal,
        High,
    }

    /// <summary>
    /// A server task: it queues jobs of one role and hands them to suitable workers.
    /// </summary>
    public interface ITask
    {
        String Name { get; }
        String Description { get; }
        CapabilityType Role { get; }
        TaskPriority Priority { get; }
        TaskState TaskState { get; }
        IEnumerable<IJob> Jobs { get; }
        IEnumerable<IJob> PendingJobs { get; }
        IEnumerable<IJobResult> JobResults { get; }
        IDictionary<String, Object> Parameters { get; }

        void Update();
        TaskStatus Status();
        void Start();
        void Stop();
        void Load();
        void Save();
        void EnqueueJob(IJob job);
        void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults);
        IJob GetSuitableJob(String machinename);
        void SetCurrentJob(IJob job);
        bool Skip(Guid id);
        bool Prioritise(Guid id);
        bool Reprocess(Guid id);
        void SendPreJobNotifications(IJob job, Uri workerUri, Guid workerGuid);
        void SendAssignedJobNotifications(IJob job, Uri workerUri, Guid workerGuid);
        void SendPostJobNotifications(IJob job, IEnumerable<IJobResult> jobResults, Uri workerUri, Guid workerGuid, String logFilename);
        bool PostJobNotificationRequired(IJob job);
        void ExceptionAlert(ILog log, Exception exception, String summary = null, String detail = null);
        void ShutdownAlert(ILog log, ShutdownType shutdownType, String summary = null, String detail = null);
        void StartupAlert(ILog log, String summary = null, String detail = null);
    } // ITask

    /// <summary>
    /// A task that also runs on a schedule.
    /// </summary>
    public interface ITimedTask : ITask
    {
        void LoadTimedTasks();
        String GetTimedTasksFile();
        void ExecuteTimedTask(TimedTaskEvent timedTaskEvent);
    } // ITimedTask
} // LORVIVIO.Pipeline.Automation.Common.Tasks namespace

namespace LORVIVIO.Pipeline.Automation.Common.Tasks
{
    /// <summary>
    /// A task that makes jobs from the changelists submitted under the locations it monitors.
    /// </summary>
    public interface IMonitoringTask : ITask
    {
        IEnumerable<String> MonitoredPaths { get; }
        UInt32 MaximumChangelist { get; set; }
    } // IMonitoringTask

    /// <summary>
    /// A monitoring task whose jobs a dispatch scheme binds to machines.
    /// </summary>
    public interface IJobManagedTask : IMonitoringTask
    {
        JobManagement.DispatchScheme DispatchScheme { get; }
        String GetJobManagementFile();
    } // IJobManagedTask
} // LORVIVIO.Pipeline.Automation.Common.Tasks namespace
