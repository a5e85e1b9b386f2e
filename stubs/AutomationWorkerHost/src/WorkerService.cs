// Stand-in for the automation worker host's worker services (the host is not in the repository): takes a job
// from the server and, on its own thread, hands it to the job processors the host loaded from the worker's
// plug-in (LORVIVIO.Pipeline.Automation.ClientWorker.dll): of those of the job's role, the first whose Process
// gives a result runs it. The processor uploads the job's log to the server's file store; the host reports the
// job (completed when the result succeeded) and its result back. A job no processor takes, or whose processor
// throws, fails, and the host's own log of it is uploaded instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace AutomationWorkerHost
{
    /// <summary>
    /// A worker's services: one job at a time.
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
    public class WorkerService : IAutomationWorkerService, IAutomationWorkerAdminService
    {
        private const String PROCESSOR_ASSEMBLY = "LORVIVIO.Pipeline.Automation.ClientWorker";

        private readonly IConfig m_Config;
        private readonly AutomationServiceConsumer m_Server;
        private readonly Uri m_FileTransfer;
        private readonly IList<IJobProcessor> m_Processors;
        private volatile WorkerState m_State = WorkerState.Idle;

        /// <summary>
        /// Raised when a job has been reported back to the server.
        /// </summary>
        public event EventHandler<IJob> JobReported;

        public WorkerService(CommandOptions options, AutomationServiceConsumer server, Uri fileTransfer)
        {
            m_Config = options.Config;
            m_Server = server;
            m_FileTransfer = fileTransfer;
            m_Processors = LoadProcessors(options, new FileTransferServiceConsumer(m_Config, fileTransfer));
        }

        /// <summary>
        /// The job processors of the worker's plug-in: each processor class with an (options, file transfer
        /// consumer) constructor; one that cannot be made is left out with a warning.
        /// </summary>
        public static IList<IJobProcessor> LoadProcessors(CommandOptions options, FileTransferServiceConsumer fileTransfer)
        {
            List<IJobProcessor> processors = new List<IJobProcessor>();
            Assembly assembly = Assembly.Load(PROCESSOR_ASSEMBLY);
            Type[] signature = new Type[] { typeof(CommandOptions), typeof(FileTransferServiceConsumer) };
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(IJobProcessor).IsAssignableFrom(t)))
            {
                ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, signature, null);
                if (null == constructor)
                    continue;
                try
                {
                    processors.Add((IJobProcessor)constructor.Invoke(new Object[] { options, fileTransfer }));
                }
                catch (TargetInvocationException ex)
                {
                    LogFactory.ApplicationLog.Warning("Job processor {0} not loaded: {1}", type.Name, ex.InnerException.Message);
                }
            }
            return (processors);
        }

        /// <summary>
        /// Hand the job to the processors of its role; the result of the first that takes it and that processor
        /// (null, null when none takes it).
        /// </summary>
        public static IJobResult RunProcessor(IEnumerable<IJobProcessor> processors, IJob job, out IJobProcessor processor)
        {
            foreach (IJobProcessor candidate in processors.Where(p => (p.Role & job.Role) != 0))
            {
                // Set first, so that a caller knows which processor threw.
                processor = candidate;
                IJobResult result = candidate.Process(job);
                if (null != result)
                    return (result);
            }
            processor = null;
            return (null);
        }

        public WorkerState GetState()
        {
            return (m_State);
        }

        public bool Process(IJob job)
        {
            lock (this)
            {
                if (WorkerState.Idle != m_State)
                    return (false);
                m_State = WorkerState.Busy;
            }
            new Thread(() => Run(job)) { IsBackground = true }.Start();
            return (true);
        }

        public bool Abort(IJob job)
        {
            return (false);
        }

        public void Shutdown(ShutdownType shutdownType)
        {
        }

        public void FlagClearCache()
        {
        }

        private void Run(IJob job)
        {
            DateTime started = DateTime.UtcNow;
            IUniversalLog log = LogFactory.CreateUniversalLog(String.Format("worker_{0}", job.ID));
            IUniversalLogFile logFile = LogFactory.CreateUniversalLogFile(String.Format("worker_{0}", job.ID), log);
            String logFilename = logFile.Filename;
            IJobResult result = null;
            IJobProcessor processor = null;
            bool threw = false;
            try
            {
                log.Message("Job {0} ({1}) for branch {2} on {3}.", job.ID, job.GetType().Name, job.BranchName, Environment.MachineName);
                foreach (String file in TriggerHelper.TriggeringFiles(job.Trigger))
                    log.Message("Triggering file: {0}", file);
                // On disk before the processor runs, so the processor's merge of the job's logs takes it in.
                logFile.Flush();
                result = RunProcessor(m_Processors, job, out processor);
                if (null == result)
                    log.Error("No job processor takes job {0} ({1}).", job.ID, job.GetType().Name);
                else
                    log.Message("Job {0} run by {1}: {2}.", job.ID, processor.GetType().Name, result.Succeeded ? "succeeded" : "failed");
            }
            catch (Exception ex)
            {
                log.ToolException(ex, "Job {0} failed{1}.", job.ID, (null != processor) ? " in " + processor.GetType().Name : "");
                result = null;
                threw = true;
            }
            finally
            {
                LogFactory.CloseUniversalLogFile(logFile);
                LogFactory.CloseUniversalLog(log);
            }
            if (null == result)
                result = (job is AssetBuilderJob) ? new AssetBuilderJobResult(job.ID, false) : new JobResult(job.ID, false);
            job.State = result.Succeeded ? JobState.Completed : JobState.Errors;
            job.ProcessingHost = Environment.MachineName;
            job.ProcessingTime = DateTime.UtcNow - started;
            job.CompletedAt = DateTime.UtcNow;
            Console.WriteLine("Job {0} run by {1}: {2}", job.ID, (null != processor) ? processor.GetType().Name : "no processor", job.State);

            // The processor uploads the job's own log; the host's log stands in for it when none ran to its end.
            if (null == processor || threw)
                new FileTransferServiceConsumer(m_Config, m_FileTransfer).UploadFile(job, logFilename, "job.ulog");
            m_Server.JobCompleted(job, new List<IJobResult>() { result });
            m_State = WorkerState.Idle;
            EventHandler<IJob> reported = this.JobReported;
            if (null != reported)
                reported(this, job);
        }
    } // WorkerService
} // AutomationWorkerHost namespace
