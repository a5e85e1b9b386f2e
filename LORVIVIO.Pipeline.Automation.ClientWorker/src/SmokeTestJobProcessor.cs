/*
 * Takes smoke test jobs meant for this worker, builds the analyzer named by the job's AnalysisType
 * and runs it. Process creates a fresh log and a per-job log file, and looks up the branch by name
 * in the configured project. It passes these with the job to the analyzer and copies the Boolean
 * from RunAnalysis into the returned JobResult. The Export attribute lets MEF discover the class
 * as an IJobProcessor.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Core;
using System.Net.Mail;
using LORVIVIO.Configuration.Automation;
using LORVIVIO.UniversalLog.Util;
using LORVIVIO.Base.Configuration.Reports;
using P4API;
using System.Data.SqlClient;
using LORVIVIO.Platform;
namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Smoke Test Job processor class
    /// </summary>
    [Export(typeof(IJobProcessor))]
    internal class SmokeTestJobProcessor : JobProcessorBase, IJobProcessor
    {
        #region Constants
        protected static readonly String LOG_CTX = "Smoke Test Job Processor";
        #endregion

        private IConfig Config;

        #region Properties
        private IUniversalLog Log { get; set; }
        private ILogTarget LogFile { get; set; }
        #endregion
        #region IJobProcessor Implementation
        /// <summary>
        /// IJobProcessor implementation
        /// </summary>
        public SmokeTestJobProcessor(CommandOptions options, FileTransferServiceConsumer uploadConsumer)
            : base(options, CapabilityType.SmokeTest, uploadConsumer, null, null, null, true)
        {
            // Kept so that Process can look up branches by name.
            this.Config = options.Config;
        }

        /// <summary>
        /// Process a Smoke Test Job
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public override IJobResult Process(IJob job)
        {
            // Starts as failed; only the analyzer's return value sets Succeeded.
            JobResult result = new JobResult(job.ID, false);
            // Role is tested as a bit set. With no shared bit, the job belongs to another
            // processor, and null is returned rather than a failed result.
            if ((job.Role & this.Role) == 0)
            {
                /// This is not the worker for the job.
                return (null);
            }

            /// Cast to the type of job we know we got..
            Log = LogFactory.CreateUniversalLog("process");
            // Named per job, so job ID 42 writes "process_42".
            LogFile = LogFactory.CreateUniversalLogFile(String.Format("process_{0}", job.ID), Log);
            BaseSmokeTestJob smokeJob = (BaseSmokeTestJob)job;

            Log.MessageCtx(LOG_CTX, "Smoke Test job found analysisType:{0} branch:{1} file:{2} cl:{3} cbcl:{4}", smokeJob.AnalysisType, smokeJob.BranchName, smokeJob.ExePath, smokeJob.Changelist, smokeJob.CodeBuilderChangelist);

            ISmokeTestAnalyzer analysis = null;
            IBranch branch = this.Config.Project.Branches[smokeJob.BranchName];
            // Parses with ignoreCase, so "mptest" selects MpTest. A string that matches no member
            // throws ArgumentException before any analyzer runs.
            switch ((SmokeTesterAnalysisType)Enum.Parse(typeof(SmokeTesterAnalysisType), smokeJob.AnalysisType, true))
            {
                case SmokeTesterAnalysisType.Metrics:
                    analysis = new SmokeTestAnalyzerMetrics(Parameters, branch, smokeJob, Log, LogFile, Options);
                    break;

                case SmokeTesterAnalysisType.MpTest:
                    analysis = new SmokeTestAnalyzerMP(Parameters, branch, smokeJob, Log, LogFile, Options);
                    break;

                case SmokeTesterAnalysisType.MonitorOutput:
                    analysis = new SmokeTestAnalyzerMonitorOutput(Parameters, branch, smokeJob, Log, LogFile, Options);
                    break;
            }

            result.Succeeded = analysis.RunAnalysis();

            Log.MessageCtx(LOG_CTX, "End of Smoke Test job.  Success:{0}", result.Succeeded);
            return result;

        }

        #endregion
    }

} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
