// Stand-in for the automation worker host's worker services (the host is not in the repository): takes a job
// from the server, runs it on its own thread, uploads the job's log to the server's file store and reports the
// job and its result back. What a real job runs (the pipeline engine, 3ds Max, compilers, the game) is not here:
// the job's work is to log what it was asked to do (trigger, files, commands) and succeed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        private readonly IConfig m_Config;
        private readonly AutomationServiceConsumer m_Server;
        private readonly Uri m_FileTransfer;
        private volatile WorkerState m_State = WorkerState.Idle;

        /// <summary>
        /// Raised when a job has been reported back to the server.
        /// </summary>
        public event EventHandler<IJob> JobReported;

        public WorkerService(IConfig config, AutomationServiceConsumer server, Uri fileTransfer)
        {
            m_Config = config;
            m_Server = server;
            m_FileTransfer = fileTransfer;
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
            IUniversalLog log = LogFactory.CreateUniversalLog(String.Format("job_{0}", job.ID));
            IUniversalLogFile logFile = LogFactory.CreateUniversalLogFile(String.Format("job_{0}", job.ID), log);
            String logFilename = logFile.Filename;
            List<IJobResult> results = new List<IJobResult>();
            try
            {
                log.Message("Job {0} ({1}) for branch {2} on {3}.", job.ID, job.GetType().Name, job.BranchName, Environment.MachineName);
                foreach (String file in TriggerHelper.TriggeringFiles(job.Trigger))
                    log.Message("Triggering file: {0}", file);
                foreach (String command in (job.PrebuildCommands ?? Enumerable.Empty<String>()).Concat(job.PostbuildCommands ?? Enumerable.Empty<String>()))
                    log.Message("Command: {0}", command);
                job.State = JobState.Completed;
                results.Add((job is AssetBuilderJob) ? new AssetBuilderJobResult(job.ID, true) : new JobResult(job.ID, true));
                log.Message("Job {0} completed.", job.ID);
            }
            catch (Exception ex)
            {
                job.State = JobState.Errors;
                results.Add(new JobResult(job.ID, false));
                log.ToolException(ex, "Job {0} failed.", job.ID);
            }
            finally
            {
                LogFactory.CloseUniversalLogFile(logFile);
                LogFactory.CloseUniversalLog(log);
            }
            job.ProcessingHost = Environment.MachineName;
            job.ProcessingTime = DateTime.UtcNow - started;
            job.CompletedAt = DateTime.UtcNow;

            new FileTransferServiceConsumer(m_Config, m_FileTransfer).UploadFile(job, logFilename, "job.ulog");
            m_Server.JobCompleted(job, results);
            m_State = WorkerState.Idle;
            EventHandler<IJob> reported = this.JobReported;
            if (null != reported)
                reported(this, job);
        }
    } // WorkerService
} // AutomationWorkerHost namespace
