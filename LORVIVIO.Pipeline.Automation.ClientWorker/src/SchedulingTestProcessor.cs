/*
 * Simulates a build for jobs triggered by changelists. It logs each changed file, waits one
 * second, then merges the job's log files and uploads the merged file. The job is marked
 * successful unless that merged file contains errors.
 */
using System;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Job processor that is designed to test that the build server is capable 
    /// of handling a set number of jobs in a certain amount of time.
    /// </summary>
    internal class SchedulingTestProcessor : JobProcessorBase
        ,IJobProcessor
    {
        public SchedulingTestProcessor(CommandOptions options, FileTransferServiceConsumer uploadConsumer)
            : base(options, CapabilityType.SchedulingTest, uploadConsumer, null, null, null, true)
        {
        }

        public override IJobResult Process(IJob job)
        {
            // Jobs that are not Job instances, or whose trigger is not a changelist trigger, get a
            // null result rather than a failed one.
            if (!(job is Job))
                return null;
            if (!(job.Trigger is IChangelistTrigger))
                return null;

            Init(job);

            JobResult result = new JobResult(job.ID, false);
            LORVIVIO.Base.Logging.Universal.IUniversalLog jobLog = LogFactory.CreateUniversalLog("process");
            ILogTarget jobLogFile = LogFactory.CreateUniversalLogFile("process", jobLog, new string[] { "automation", job.ID.ToString() });

            ChangelistTrigger trigger = (ChangelistTrigger)job.Trigger;
            foreach (string file in trigger.Files)
            {
                jobLog.Message("File: {0} changed.", file);
            }

            // Each job takes at least one second here, however many files changed.
            System.Threading.Thread.Sleep(1000);

            // Flushed before merging so the merged copy holds every per-file message written
            // above.
            jobLogFile.Flush();

            string remoteFile = CopyMergeAndCleanLogFiles(jobLog, job, true);

            bool buildSucceeded = false;
            if (!String.IsNullOrEmpty(remoteFile))
            {
                // ContainsErrors returns true when the merged log holds errors, so despite the
                // variable's name a true value here makes the job fail. When no merged file name
                // comes back, the job counts as succeeded.
                buildSucceeded = LORVIVIO.Base.Logging.Universal.UniversalLogFile.ContainsErrors(remoteFile);
                FileTransferServiceConsumer.UploadFile(job, remoteFile, "");
            }

            result.Succeeded = !buildSucceeded;
            return result;
        }
    }
} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
