using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Stats;

namespace LORVIVIO.Pipeline.Automation.Database.Common.ServiceContract
{
    /// <summary>
    /// Job database service: stores the automation jobs, their results, their changes and their
    /// log messages. Ids, types and dates go over the wire as strings.
    /// </summary>
    [ServiceContract]
    public interface IJobDatabaseService
    {
        #region Jobs
        /// <summary>
        /// All jobs; an empty server and -1 for limit or offset mean no filter.
        /// </summary>
        [OperationContract]
        IList<JobModel> GetAllJobs(String server, int limit, int offset);

        /// <summary>
        /// Jobs of a type (assembly-qualified name of a job model class).
        /// </summary>
        [OperationContract]
        IList<JobModel> GetAllJobsByType(String type, String server, int limit, int offset);

        /// <summary>
        /// Jobs processed by a host.
        /// </summary>
        [OperationContract]
        IList<JobModel> GetAllJobsForProcessingHost(String host, int limit, int offset);

        /// <summary>
        /// Job by id; null if there is none.
        /// </summary>
        [OperationContract]
        JobModel GetJob(String id);

        /// <summary>
        /// Change history of a job; null if there is no such job.
        /// </summary>
        [OperationContract]
        IEnumerable<Change> GetAllChangesForJob(String id);

        [OperationContract]
        bool CreateJob(JobModel job);

        [OperationContract]
        bool UpdateJob(JobModel job);
        #endregion // Jobs

        #region Job Results
        [OperationContract]
        bool CreateJobResult(JobResultModel jobResult);

        [OperationContract]
        bool UpdateJobResult(JobResultModel jobResult);

        /// <summary>
        /// Result of a job, by job id; null if there is none.
        /// </summary>
        [OperationContract]
        JobResultModel GetJobResult(String id);
        #endregion // Job Results

        #region Stats
        /// <summary>
        /// Jobs created between two dates (inclusive).
        /// </summary>
        [OperationContract]
        IList<JobModel> GetAllJobsByDate(String from, String to, String server, int limit, int offset);

        [OperationContract]
        IList<JobModel> GetAllJobsByDateAndType(String typeStr, String from, String to, String server, int limit, int offset);

        /// <summary>
        /// Number of jobs of a type on a server, in total and by state.
        /// </summary>
        [OperationContract]
        ServerSummary GetJobStats(String server, String typeStr);
        #endregion // Stats

        #region Log Messages
        [OperationContract]
        bool CreateLogMessage(MessageModel logMessage);

        [OperationContract]
        bool CreateLogMessageFromList(IEnumerable<MessageModel> logMessages);

        /// <summary>
        /// Error messages logged for a job.
        /// </summary>
        [OperationContract]
        IEnumerable<MessageModel> GetErrorsForJob(String id);
        #endregion // Log Messages
    } // IJobDatabaseService
} // LORVIVIO.Pipeline.Automation.Database.Common.ServiceContract
