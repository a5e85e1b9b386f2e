/*
 * Coordinates automation work: it holds server tasks for the configured roles, tracks registered
 * workers, and on every tick updates the active tasks and hands one job to each idle worker.
 * Workers register over the service interface, get jobs through DispatchJobs, and report back
 * through JobCompleted, which frees the worker, updates the task's copy of the job and sends
 * notifications. The service runs as one instance with concurrent calls, so m_Workers is locked
 * and its lock also guards m_JobDispatch. Start blocks in its loop until Stop sets m_StopEvent,
 * which can come from an administration Shutdown or from Enter on the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Automation.ServerHost.Tasks;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Services
{
    /// <summary>
    /// The automation server: runs the server tasks of its roles, keeps the registered workers, hands each idle
    /// worker a suitable job of a task its capability covers, and takes back the finished jobs and their results.
    /// Its administration side reports and controls tasks, jobs and workers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.Job))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.AssetBuilderJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.CommandRunnerJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.CodeBuilderJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.CodeBuilder2Job))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.CutSceneRPFBuilderJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.ScriptBuilderJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.BaseSmokeTestJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.SmokeTestMetricsJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.SmokeTesMonitorOutputLJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.MapExportJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.FrameCaptureJob))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.JobResult))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.SubmittedChangelistJobResult))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.AssetBuilderJobResult))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Jobs.IJobResult[]))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Triggers.FilesTrigger))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Triggers.ChangelistTrigger))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Triggers.UserRequestTrigger))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Triggers.TimedTrigger))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Triggers.MultiTrigger))]
    [ServiceKnownType(typeof(LORVIVIO.Pipeline.Automation.Common.Triggers.ITrigger[]))]
    [AutomationKnownTypes]
    public class AutomationService : IAutomationService, IAutomationAdminService
    {
        #region Constants
        private static readonly String LOG_CTX = "Automation Service";
        // Milliseconds between loop iterations in Start, used as the WaitOne timeout.
        private static readonly int DEFAULT_CLIENT_UPDATE_TICK = 5000;
        #endregion // Constants

        #region Nested Types
        /// <summary>
        /// A registered worker.
        /// </summary>
        private class Worker
        {
            /// <summary>
            /// Status.AssignedJob is Guid.Empty while the worker holds no job; DispatchJobs and
            /// JobCompleted set and clear it.
            /// </summary>
            public WorkerStatus Status;
            /// <summary>
            /// Consumer is the client used to poll the worker's state and send it jobs.
            /// </summary>
            public AutomationWorkerConsumer Consumer;
        }
        #endregion // Nested Types

        #region Member Data
        private readonly CommandOptions m_Options;
        private readonly IConfig m_Config;
        private readonly IUniversalLog m_Log;
        private readonly InMemoryUniversalLogTarget m_LogBuffer;
        private readonly bool m_DisableConfigSync;
        private readonly IList<ITask> m_Tasks;
        private readonly IDictionary<Guid, Worker> m_Workers;
        // Binds a job ID to the host that must run it; DispatchJobs gives a bound job only to
        // workers on that host, and JobCompleted removes the binding.
        private readonly IDictionary<Guid, String> m_JobDispatch;
        // Once set, the event stays set: it ends the loop in Start, and Stop uses it to detect an
        // earlier stop.
        private readonly ManualResetEvent m_StopEvent;
        // Read again on every wait in Start, so SetClientUpdateTick takes effect from the next
        // iteration.
        private int m_ClientUpdateTick;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Capabilities (roles) the server runs tasks for.
        /// </summary>
        public CapabilityType Capabilities { get; private set; }

        /// <summary>
        /// Why the server stopped (or was asked to); combined flags.
        /// </summary>
        public ShutdownType ShutdownType { get; private set; }

        /// <summary>
        /// The server tasks.
        /// </summary>
        public IEnumerable<ITask> Tasks
        {
            get { return (m_Tasks); }
        }
        #endregion // Properties

        #region Constructor(s)
        public AutomationService(CommandOptions options, IConfig config, CapabilityType capabilities, bool disableConfigSync)
        {
            m_Options = options;
            m_Config = config;
            m_DisableConfigSync = disableConfigSync;
            this.Capabilities = capabilities;
            this.ShutdownType = ShutdownType.None;
            // LogFactory must be initialized before the universal log is created.
            LogFactory.Initialize();
            m_Log = LogFactory.CreateUniversalLog(LOG_CTX);
            m_LogBuffer = new InMemoryUniversalLogTarget();
            // The in-memory buffer receives every message logged on m_Log from now on;
            // CoordinatorLog and CoordinatorLogMessageCount read from it.
            m_LogBuffer.Connect(m_Log);
            m_Workers = new Dictionary<Guid, Worker>();
            m_JobDispatch = new Dictionary<Guid, String>();
            m_StopEvent = new ManualResetEvent(false);
            m_ClientUpdateTick = DEFAULT_CLIENT_UPDATE_TICK;
            m_Tasks = CreateTasks(options, capabilities);
            foreach (ITask task in m_Tasks)
                m_Log.MessageCtx(LOG_CTX, "Task {0} ({1}) for role {2}.", task.Name, task.GetType().Name, task.Role);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Load the tasks' saved state and run: update the tasks and dispatch jobs to idle workers every client
        /// update tick, until the server is stopped (Stop, an administration Shutdown or Enter on the console).
        /// </summary>
        public void Start()
        {
            // Saved task state is loaded before the first update so that queued jobs are available
            // for dispatch.
            foreach (ITask task in m_Tasks)
                task.Load();
            StartupAlert(m_Log, String.Format("Startup: {0}", Environment.MachineName));

            // A background thread does not keep the process alive after Start returns.
            Thread consoleThread = new Thread(WaitForConsole) { IsBackground = true };
            consoleThread.Start();

            m_Log.MessageCtx(LOG_CTX, "Automation service running ({0} tasks); press Enter to stop.", m_Tasks.Count);
            do
            {
                // An exception is logged and the loop goes on with the next tick, so one failing
                // update does not stop the server.
                try
                {
                    foreach (ITask task in m_Tasks.Where(t => t.TaskState == TaskState.Active))
                        task.Update();
                    DispatchJobs();
                }
                catch (Exception ex)
                {
                    m_Log.ToolExceptionCtx(LOG_CTX, ex, "Error updating tasks.");
                }
            }
            while (!m_StopEvent.WaitOne(m_ClientUpdateTick));
        }

        /// <summary>
        /// Stop running and save the tasks' state.
        /// </summary>
        public void Stop(ShutdownType shutdownType)
        {
            // Shutdown reasons accumulate: a ConsoleKill after an administration shutdown leaves
            // both flags set.
            this.ShutdownType |= shutdownType;
            // If the server is already stopped, the tasks are not saved a second time.
            if (m_StopEvent.WaitOne(0))
                return;
            m_StopEvent.Set();
            foreach (ITask task in m_Tasks)
                task.Save();
        }

        public void ExceptionAlert(ILog log, Exception exception, String summary = null, String detail = null)
        {
            foreach (ITask task in m_Tasks)
                task.ExceptionAlert(log, exception, summary, detail);
        }

        public void ShutdownAlert(ILog log, ShutdownType shutdownType, String summary = null, String detail = null)
        {
            foreach (ITask task in m_Tasks)
                task.ShutdownAlert(log, shutdownType, summary, detail);
        }

        public void StartupAlert(ILog log, String summary = null, String detail = null)
        {
            foreach (ITask task in m_Tasks)
                task.StartupAlert(log, summary, detail);
        }
        #endregion // Controller Methods

        #region IAutomationService Methods
        public Guid RegisterWorker(String workerConnection, Capability capability)
        {
            // An invalid or relative connection string makes the Uri constructor throw before any
            // worker is added.
            Uri uri = new Uri(workerConnection);
            lock (m_Workers)
            {
                // A worker that registers again (restarted) replaces its old entry.
                foreach (Guid old in m_Workers.Where(w => w.Value.Status.ServiceConnection == uri).Select(w => w.Key).ToList())
                    m_Workers.Remove(old);
                Worker worker = new Worker()
                {
                    Status = new WorkerStatus() { ID = Guid.NewGuid(), ServiceConnection = uri, State = WorkerState.Idle, Capability = capability },
                    Consumer = new AutomationWorkerConsumer(uri)
                };
                m_Workers.Add(worker.Status.ID, worker);
                m_Log.MessageCtx(LOG_CTX, "Worker {0} registered: {1} ({2}).", worker.Status.ID, uri, capability);
                return (worker.Status.ID);
            }
        }

        public void UnregisterWorker(Guid id)
        {
            lock (m_Workers)
            {
                Worker worker;
                if (!m_Workers.TryGetValue(id, out worker))
                    return;
                m_Workers.Remove(id);
                m_Log.MessageCtx(LOG_CTX, "Worker {0} unregistered.", id);
                // The job is put back to pending only if it is still Assigned, so another worker
                // can pick it up on a later tick.
                if (Guid.Empty != worker.Status.AssignedJob)
                    ReturnJob(worker.Status.AssignedJob);
            }
        }

        public bool IsWorkerRegistered(Guid id)
        {
            lock (m_Workers)
                return (m_Workers.ContainsKey(id));
        }

        public bool EnqueueJob(IJob job)
        {
            // A task whose role matches exactly is preferred; otherwise the first task sharing any
            // role flag takes the job. For example, a job with MapBuilder goes to the
            // AssetBuilderTask when no task has exactly that role.
            ITask task = m_Tasks.FirstOrDefault(t => t.Role == job.Role) ?? m_Tasks.FirstOrDefault(t => (t.Role & job.Role) != 0);
            if (null == task)
            {
                m_Log.WarningCtx(LOG_CTX, "No task takes job {0} of role {1}.", job.ID, job.Role);
                return (false);
            }
            job.State = JobState.Pending;
            task.EnqueueJob(job);
            // The task is saved immediately, so the queued job is kept even if the server stops
            // before the next tick.
            task.Save();
            m_Log.MessageCtx(LOG_CTX, "Job {0} queued on task {1}.", job.ID, task.Name);
            return (true);
        }

        public void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            // A null result list is treated as empty.
            IJobResult[] results = (jobResults ?? Enumerable.Empty<IJobResult>()).ToArray();
            ITask task = TaskOfJob(job.ID);
            if (null == task)
            {
                m_Log.ErrorCtx(LOG_CTX, "Completed job {0} is on no task.", job.ID);
                return;
            }
            // The values the worker reports are copied onto the task's own queued instance, and
            // that instance is what the task, the save and the notifications use.
            IJob queued = task.Jobs.First(j => j.ID == job.ID);
            queued.State = job.State;
            queued.ProcessingHost = job.ProcessingHost;
            queued.ProcessedAt = job.ProcessedAt;
            queued.ProcessingTime = job.ProcessingTime;
            // An unset CompletedAt (DateTime.MinValue) is replaced with the current UTC time.
            queued.CompletedAt = (DateTime.MinValue == job.CompletedAt) ? DateTime.UtcNow : job.CompletedAt;
            task.JobCompleted(queued, results);

            Worker worker;
            lock (m_Workers)
            {
                // The worker is found by its assigned job rather than by the caller; if it has
                // already unregistered, the worker is null and the notification gets no connection
                // and Guid.Empty.
                worker = m_Workers.Values.FirstOrDefault(w => w.Status.AssignedJob == job.ID);
                if (null != worker)
                {
                    worker.Status.AssignedJob = Guid.Empty;
                    worker.Status.State = WorkerState.Idle;
                }
                // The host binding ends with the job, so a reprocessed job can run on any host.
                m_JobDispatch.Remove(job.ID);
            }
            m_Log.MessageCtx(LOG_CTX, "Job {0} completed on {1}: {2} ({3} results).", job.ID, job.ProcessingHost, queued.State, results.Length);
            task.Save();

            if (task.PostJobNotificationRequired(queued))
            {
                // The post-job notification receives the path of job.ulog in this job's transfer
                // directory.
                String logFilename = Path.Combine(FileTransferService.GetJobDirectory(m_Config, job.ID), "job.ulog");
                Notify(() => task.SendPostJobNotifications(queued, results, (null != worker) ? worker.Status.ServiceConnection : null,
                    (null != worker) ? worker.Status.ID : Guid.Empty, logFilename));
            }
        }
        #endregion // IAutomationService Methods

        #region IAutomationAdminService Methods
        public TaskStatus[] Monitor()
        {
            return (m_Tasks.Select(t => t.Status()).ToArray());
        }

        public TaskStatus[] MonitorFiltered(CapabilityType role, int start, int count)
        {
            // Only tasks whose role equals role exactly are included. Jobs are sorted newest first
            // and paged, so start 20 with count 10 returns the 21st to 30th newest jobs of each
            // task.
            return (m_Tasks.Where(t => t.Role == role).Select(t =>
            {
                TaskStatus status = t.Status();
                status.Jobs = status.Jobs.OrderByDescending(j => j.CreatedAt).Skip(start).Take(count).ToArray();
                return (status);
            }).ToArray());
        }

        public int MonitorFilteredCount(CapabilityType role)
        {
            // The count covers every job of the matching tasks, matching the list that
            // MonitorFiltered pages through.
            return (m_Tasks.Where(t => t.Role == role).Sum(t => t.Jobs.Count()));
        }

        public WorkerStatus[] Clients()
        {
            lock (m_Workers)
                return (m_Workers.Values.Select(w => w.Status).ToArray());
        }

        public JobResponse SkipJob(Guid id)
        {
            // Any stops at the first task that holds the job, so only that task is asked to skip
            // it; the response reports false when no task holds it.
            return (new JobResponse(id, JobOp.Skip, m_Tasks.Any(t => t.Jobs.Any(j => j.ID == id) && t.Skip(id))));
        }

        public JobResponse PrioritiseJob(Guid id)
        {
            return (new JobResponse(id, JobOp.Prioritised, m_Tasks.Any(t => t.Jobs.Any(j => j.ID == id) && t.Prioritise(id))));
        }

        public JobResponse ReprocessJob(Guid id)
        {
            ITask task = TaskOfJob(id);
            if (null == task)
                return (new JobResponse(id, JobOp.Reprocessed, false));
            task.Reprocess(id);
            // Success means the job is Pending after Reprocess.
            return (new JobResponse(id, JobOp.Reprocessed, task.Jobs.First(j => j.ID == id).State == JobState.Pending));
        }

        public IDictionary<int, String> EnumValues(String type)
        {
            // The type is looked up by full name in every loaded assembly, and the first match
            // that is an enum is used; an unknown name gives an empty dictionary.
            Type enumType = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(type, false))
                .FirstOrDefault(t => null != t && t.IsEnum);
            if (null == enumType)
                return (new Dictionary<int, String>());
            Dictionary<int, String> values = new Dictionary<int, String>();
            foreach (Object value in Enum.GetValues(enumType))
            {
                int key = Convert.ToInt32(value);
                // When several names share a number, the first one returned by Enum.GetValues
                // keeps the key and the rest are dropped.
                if (!values.ContainsKey(key))
                    values.Add(key, value.ToString());
            }
            return (values);
        }

        public int CoordinatorLogMessageCount()
        {
            return (m_LogBuffer.Buffer.Count());
        }

        public XmlDocument CoordinatorLog(int startIdx = 0, int messageCount = 0)
        {
            IEnumerable<InMemoryUniversalLogTarget.BufferedMessage> messages = m_LogBuffer.Buffer.Skip(startIdx);
            // A messageCount of zero or less returns every message from startIdx to the end.
            if (messageCount > 0)
                messages = messages.Take(messageCount);
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("ulog");
            doc.AppendChild(root);
            foreach (InMemoryUniversalLogTarget.BufferedMessage message in messages)
            {
                // Each element is named after the lowercased level, and its timestamp uses the
                // round-trip "o" format.
                XmlElement element = doc.CreateElement(message.Level.ToString().ToLowerInvariant());
                element.SetAttribute("context", message.Context);
                element.SetAttribute("timestamp", message.Timestamp.ToString("o"));
                element.InnerText = message.Message;
                root.AppendChild(element);
            }
            return (doc);
        }

        public void ClearAllWorkersCache()
        {
            foreach (Worker worker in SnapshotWorkers())
                worker.Consumer.FlagClearCache();
        }

        public void Shutdown(ShutdownType shutdownType, String reason)
        {
            m_Log.WarningCtx(LOG_CTX, "Shutdown requested ({0}): {1}", shutdownType, reason);
            Stop(shutdownType);
        }

        public void SetTaskParam(String taskName, String paramName, String paramValue)
        {
            ITask task = TaskByName(taskName);
            if (null == task)
                return;
            Object current;
            Object value = paramValue;
            // The string is converted to the type of the current value, so "5" becomes the int 5
            // when the parameter holds 3. With no current value, or a null one, the string is
            // stored as it is. Convert.ChangeType throws when the conversion fails, and the
            // parameter then keeps its old value.
            if (task.Parameters.TryGetValue(paramName, out current) && null != current)
                value = Convert.ChangeType(paramValue, current.GetType());
            task.Parameters[paramName] = value;
            m_Log.MessageCtx(LOG_CTX, "Task {0} parameter {1} set to {2}.", taskName, paramName, paramValue);
        }

        public void StartTask(String taskName)
        {
            ITask task = TaskByName(taskName);
            if (null != task)
                task.Start();
        }

        public void StopTask(String taskName)
        {
            ITask task = TaskByName(taskName);
            if (null != task)
                task.Stop();
        }

        public IDictionary<String, Object> GetTaskParams(String taskName)
        {
            ITask task = TaskByName(taskName);
            // A copy is returned, so changes to it do not reach the task.
            return ((null != task) ? new Dictionary<String, Object>(task.Parameters) : new Dictionary<String, Object>());
        }

        public void SetClientUpdateTick(int tickMs)
        {
            // The tick is kept at 100 ms or more: 50 becomes 100.
            m_ClientUpdateTick = Math.Max(100, tickMs);
        }

        public void SetJobDispatch(Guid jobId, String host)
        {
            // The same lock as m_Workers is used because DispatchJobs reads this map under that
            // lock.
            lock (m_Workers)
                m_JobDispatch[jobId] = host;
        }
        #endregion // IAutomationAdminService Methods

        #region Private Methods
        /// <summary>
        /// Hand each idle worker a suitable job of the highest priority task its capability covers.
        /// </summary>
        private void DispatchJobs()
        {
            foreach (Worker worker in SnapshotWorkers())
            {
                // Workers that already hold a job are not polled; they become free again only
                // through JobCompleted or by unregistering.
                if (Guid.Empty != worker.Status.AssignedJob)
                    continue;
                WorkerState state = worker.Consumer.GetState();
                // The polled state is stored so that Clients reports it.
                worker.Status.State = state;
                if (WorkerState.Idle != state)
                    continue;

                String host = worker.Status.ServiceConnection.Host;
                // Active tasks whose role the worker supports are tried from highest priority
                // down. OrderByDescending is stable, so tasks of equal priority keep their order
                // from CreateTasks.
                foreach (ITask task in m_Tasks.Where(t => t.TaskState == TaskState.Active && worker.Status.Capability.Supports(t.Role))
                    .OrderByDescending(t => t.Priority))
                {
                    IJob job = task.GetSuitableJob(host);
                    if (null == job)
                        continue;
                    String boundHost;
                    lock (m_Workers)
                    {
                        // A job bound to another host is passed over for this worker, and the next
                        // task is tried. Hosts are compared case-insensitively.
                        if (m_JobDispatch.TryGetValue(job.ID, out boundHost) && !String.Equals(boundHost, host, StringComparison.OrdinalIgnoreCase))
                            continue;
                    }
                    job.State = JobState.Assigned;
                    job.ProcessingHost = host;
                    job.ProcessedAt = DateTime.UtcNow;
                    task.SetCurrentJob(job);
                    worker.Status.AssignedJob = job.ID;
                    worker.Status.State = WorkerState.Busy;
                    m_Log.MessageCtx(LOG_CTX, "Job {0} of task {1} assigned to worker {2}.", job.ID, task.Name, worker.Status.ServiceConnection);
                    // If the worker refuses the job, the job goes back to Pending and the worker
                    // is marked Unknown, so both are tried again on a later tick.
                    if (!worker.Consumer.Process(job))
                    {
                        m_Log.WarningCtx(LOG_CTX, "Worker {0} did not take job {1}.", worker.Status.ServiceConnection, job.ID);
                        job.State = JobState.Pending;
                        worker.Status.AssignedJob = Guid.Empty;
                        worker.Status.State = WorkerState.Unknown;
                    }
                    // The task is saved whether or not the hand-over succeeded, so the stored
                    // state matches the job's state.
                    task.Save();
                    if (JobState.Assigned == job.State)
                        Notify(() => task.SendAssignedJobNotifications(job, worker.Status.ServiceConnection, worker.Status.ID));
                    // A worker receives at most one job per tick, even when its handover failed.
                    break;
                }
            }
        }

        /// <summary>
        /// Send a job notification; a failure to send is logged and does not stop the job.
        /// </summary>
        private void Notify(Action send)
        {
            try
            {
                send();
            }
            catch (Exception ex)
            {
                m_Log.ToolExceptionCtx(LOG_CTX, ex, "Error sending job notification.");
            }
        }

        /// <summary>
        /// Put a job a worker held back to pending.
        /// </summary>
        private void ReturnJob(Guid jobId)
        {
            // Called from UnregisterWorker under the m_Workers lock; this method takes no lock of
            // its own.
            ITask task = TaskOfJob(jobId);
            if (null == task)
                return;
            IJob job = task.Jobs.First(j => j.ID == jobId);
            // Only an Assigned job is reset; a job that is already completed or in another state
            // keeps its state.
            if (JobState.Assigned == job.State)
                job.State = JobState.Pending;
        }

        private IEnumerable<Worker> SnapshotWorkers()
        {
            // Returns an array, so callers can loop over it and call workers outside the lock
            // while registrations change the dictionary.
            lock (m_Workers)
                return (m_Workers.Values.ToArray());
        }

        private ITask TaskOfJob(Guid jobId)
        {
            return (m_Tasks.FirstOrDefault(t => t.Jobs.Any(j => j.ID == jobId)));
        }

        private ITask TaskByName(String taskName)
        {
            // Task names are matched case-insensitively; a miss is logged and returns null, which
            // the callers treat as doing nothing.
            ITask task = m_Tasks.FirstOrDefault(t => String.Equals(t.Name, taskName, StringComparison.OrdinalIgnoreCase));
            if (null == task)
                m_Log.WarningCtx(LOG_CTX, "No task named {0}.", taskName);
            return (task);
        }

        /// <summary>
        /// Enter on the console stops the server; a closed input (no console) does not.
        /// </summary>
        private void WaitForConsole()
        {
            try
            {
                // ReadLine returns null at the end of input, as with redirected or closed input,
                // so the server does not stop in that case.
                if (null != Console.ReadLine())
                    Stop(ShutdownType.ConsoleKill);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The server tasks of the roles.
        /// </summary>
        private static IList<ITask> CreateTasks(CommandOptions options, CapabilityType capabilities)
        {
            List<ITask> tasks = new List<ITask>();
            // A single AssetBuilderTask serves both MapBuilder and ProcessBuilder.
            if (capabilities.HasFlag(CapabilityType.MapBuilder) || capabilities.HasFlag(CapabilityType.ProcessBuilder))
                tasks.Add(new AssetBuilderTask(options));
            if (capabilities.HasFlag(CapabilityType.CutsceneExport))
                tasks.Add(new CutsceneExportTask(options));
            if (capabilities.HasFlag(CapabilityType.CodeBuilder))
                tasks.Add(new CodeBuilderTask(new String[0], options));
            if (capabilities.HasFlag(CapabilityType.CodeBuilder2))
                tasks.Add(new CodeBuilder2Task(options));
            if (capabilities.HasFlag(CapabilityType.ScriptBuilder))
                tasks.Add(new ScriptBuilderTask(options));
            if (capabilities.HasFlag(CapabilityType.SmokeTester))
                tasks.Add(new SmokeTestTask(options));
            if (capabilities.HasFlag(CapabilityType.CommandRunner))
                tasks.Add(new CommandRunnerTask(options));
            if (capabilities.HasFlag(CapabilityType.DatabaseManager))
                tasks.Add(new DatabaseManagerTask(options));
            if (capabilities.HasFlag(CapabilityType.CutsceneRpfBuilder))
                tasks.Add(new CutSceneRPFBuilderTask(options));
            if (capabilities.HasFlag(CapabilityType.FrameCapture))
                tasks.Add(new FrameCaptureTask(options));
            if (capabilities.HasFlag(CapabilityType.CutsceneScripter))
                tasks.Add(new CutsceneScripterTask(options));
            // The order of this list decides which task EnqueueJob and TaskOfJob find first, and
            // how ties in priority are broken during dispatch.
            return (tasks);
        }
        #endregion // Private Methods
    } // AutomationService
} // LORVIVIO.Pipeline.Automation.ServerHost.Services namespace
