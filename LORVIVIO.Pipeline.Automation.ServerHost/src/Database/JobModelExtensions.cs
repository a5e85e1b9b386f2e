using System;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;

namespace LORVIVIO.Pipeline.Automation.Database.Common.Extensions
{
    /// <summary>
    /// The job database's records of automation jobs and results.
    /// </summary>
    public static class JobModelExtensions
    {
        /// <summary>
        /// The job's database record (an asset builder record for an asset build); the server is left for the caller.
        /// The creation time is kept in whole seconds, as the database stores it, so that a stored job compares equal.
        /// </summary>
        public static JobModel Convert(this IJob job)
        {
            JobModel model = (job is AssetBuilderJob) ? new AssetBuilderJobModel() : new JobModel();
            model.ID = job.ID;
            model.CreatedAt = job.CreatedAt.AddTicks(-(job.CreatedAt.Ticks % TimeSpan.TicksPerSecond));
            model.ProcessingHost = job.ProcessingHost;
            model.State = job.State.ToString();
            return (model);
        }

        /// <summary>
        /// The result's database record.
        /// </summary>
        public static JobResultModel Convert(this IJobResult jobResult)
        {
            return (new JobResultModel() { JobId = jobResult.JobId, Succeeded = jobResult.Succeeded });
        }
    } // JobModelExtensions
} // LORVIVIO.Pipeline.Automation.Database.Common.Extensions namespace
