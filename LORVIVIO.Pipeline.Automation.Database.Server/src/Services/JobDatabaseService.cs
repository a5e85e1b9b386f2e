/*
 * Exposes storage of jobs, job results and log messages as a WCF service. Each public method wraps
 * a private command in a lambda over IRepositoryLocator and passes it to the base ExecuteCommand,
 * which supplies the locator. The private commands build NHibernate DetachedCriteria, and the list
 * queries share BuildLimit for paging, a CreatedAt date window and a server match. Type names
 * arrive as strings and are resolved with Type.GetType. Dates arrive as strings and are parsed
 * with DateTime.Parse before the command is built. Log writes report a failed save as false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Services.Common;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities;
using LORVIVIO.Pipeline.Automation.Database.Server.Repository;
using LORVIVIO.Pipeline.Automation.Database.Common.ServiceContract;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults;
using NHibernate.Criterion;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Stats;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs.MappingStrategies;

namespace LORVIVIO.Pipeline.Automation.Database.Server.Services
{
    /// <summary>
    /// One instance serves every call, and calls may run at the same time, so per-call values live
    /// only in the locals the lambdas capture; this class declares no fields of its own.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class JobDatabaseService : ServiceBase, IJobDatabaseService
    {
        #region Constructor

        public JobDatabaseService(IServiceHostConfig config)
            : base(config)
        { }
        #endregion // Constructor
        #region IJobDatabaseService Implementation
        /// <summary>
        /// Passing default(DateTime) for both bounds makes BuildLimit skip the date filter; a limit
        /// or offset of -1 turns paging off, and an empty server adds no server restriction.
        /// </summary>
        public IList<JobModel> GetAllJobs(string server = "", int limit = -1, int offset = -1)
        {
            Func<IRepositoryLocator, IList<JobModel>> query = (locator) => 
                GetAllJobsCommand(locator, server, limit, offset, new DateTime(), new DateTime());

            return base.ExecuteCommand<IList<JobModel>>(query);
        }
        public IList<JobModel> GetAllJobsByDate(string from, string to, string server = "", int limit = -1, int offset = -1)
        {
            // DateTime.Parse uses the current culture and throws on unparsable text before any
            // command runs; a bound that parses to DateTime.MinValue (such as "0001-01-01") is
            // treated by BuildLimit as absent.
            DateTime fromDate = DateTime.Parse(from);
            DateTime toDate = DateTime.Parse(to);
            Func<IRepositoryLocator, IList<JobModel>> query = (locator) =>
                GetAllJobsCommand(locator, server, limit, offset, fromDate, toDate);
            return base.ExecuteCommand<IList<JobModel>>(query);
        }
        public IList<JobModel> GetAllJobsByType(String typeStr, string server = "", int limit = -1, int offset = -1)
        {
            // typeStr must be a name Type.GetType can resolve, such as an assembly-qualified name
            // for a type outside the calling assembly; otherwise type is null.
            Type type = Type.GetType(typeStr);
            Func<IRepositoryLocator, IList<JobModel>> query = (locator) =>
                GetAllJobsByTypeCommand(locator, type, server, limit, offset, new DateTime(), new DateTime());
            return base.ExecuteCommand<IList<JobModel>>(query);
        }
        public IList<JobModel> GetAllJobsByDateAndType(String typeStr, string from, string to, string server = "", int limit = -1, int offset = -1)
        {
            DateTime fromDate = DateTime.Parse(from);
            DateTime toDate = DateTime.Parse(to);
            // Both dates are parsed before the type is resolved, so a bad date fails first.
            Type type = Type.GetType(typeStr);
            Func<IRepositoryLocator, IList<JobModel>> query = (locator) =>
                GetAllJobsByTypeCommand(locator, type, server, limit, offset, fromDate, toDate);

            return base.ExecuteCommand<IList<JobModel>>(query);
        }
        public IList<JobModel> GetAllJobsForProcessingHost(string host, int limit = -1, int offset = -1)
        {
            // ProcessingHost is matched exactly here, unlike the case-insensitive Server match
            // that BuildLimit applies.
            Func<IRepositoryLocator, IList<JobModel>> query = (locator) =>
                    GetAllJobsForProcessingHostCommand(locator, host, limit, offset, new DateTime(), new DateTime());
            return base.ExecuteCommand<IList<JobModel>>(query);
        }
        public JobModel GetJob(string id)
        {
            // id must be a GUID string; new Guid throws inside the command otherwise.
            Func<IRepositoryLocator, JobModel> query = (locator) => GetJobCommand(locator, id);
            return base.ExecuteCommand<JobModel>(query);
        }
        public JobResultModel GetJobResult(string id)
        {
            // The lookup is by JobId, so id is the GUID of the owning job, not a key of the result
            // itself.
            Func<IRepositoryLocator, JobResultModel> query = (locator) => GetJobResultCommand(locator, id);
            return base.ExecuteCommand<JobResultModel>(query);
        }
        public bool CreateJob(JobModel job)
        {
            // A null job returns false without touching the repository; true only means
            // ExecuteCommand returned.
            if (job == null)
                return false;

            Action<IRepositoryLocator> query = (locator) => CreateJobCommand(locator, job);
            base.ExecuteCommand(query);
            return true;
        }
        public bool UpdateJob(JobModel job)
        {
            if (job == null)
                return false;

            // Uses Update rather than the SaveOrUpdate that CreateJob uses.
            Action<IRepositoryLocator> query = (locator) => UpdateJobCommand(locator, job);
            base.ExecuteCommand(query);
            return true;
        }
        public bool CreateJobResult(JobResultModel job)
        {
            if (job == null)
                return false;

            Action<IRepositoryLocator> query = (locator) => CreateJobResultCommand(locator, job);
            base.ExecuteCommand(query);
            return true;
        }
        public bool UpdateJobResult(JobResultModel job)
        {
            if (job == null)
                return false;

            Action<IRepositoryLocator> query = (locator) => UpdateJobResultCommand(locator, job);
            base.ExecuteCommand(query);
            return true;
        }
        public IEnumerable<Change> GetAllChangesForJob(string id)
        {
            // Returns null when no job has this id.
            Func<IRepositoryLocator, IEnumerable<Change>> query = (locator) => GetAllChangesForJobCommand(locator, id);
            return base.ExecuteCommand<IEnumerable<Change>>(query);
        }
        public ServerSummary GetJobStats(string server, string typeStr)
        {
            Type type = Type.GetType(typeStr);
            // Counts every job of the given type on the server, with no paging or date window.
            Func<IRepositoryLocator, ServerSummary> query = (locator) => ServerSummaryCommand(locator, server, type);
            return base.ExecuteCommand<ServerSummary>(query);
        }
        #endregion // IJobDatabaseService Implementation

        #region LogMessages
        public bool CreateLogMessage(MessageModel logMessage)
        {
            // The result is whatever the private CreateLogMessage reports, which is false if Save
            // threw.
            Func<IRepositoryLocator, bool> query = (locator) => CreateLogMessage(locator, logMessage);
            return base.ExecuteCommand<bool>(query);
        }
        public bool CreateLogMessageFromList(IEnumerable<MessageModel> logMessages)
        {
            // Each message goes through its own ExecuteCommand call, and the loop stops at the
            // first failure. For example, with three messages where the second fails, the first
            // has already gone through its own command, false is returned and the third is never
            // tried. An empty list returns true.
            foreach (MessageModel message in logMessages)
            {
                Func<IRepositoryLocator, bool> query = (locator) => CreateLogMessage(locator, message);
                bool success = base.ExecuteCommand<bool>(query);
                if (success == false)
                    return false;
            }
            return true;
        }
        public IEnumerable<MessageModel> GetErrorsForJob(string id)
        {
            Func<IRepositoryLocator, IEnumerable<MessageModel>> query = (locator) => GetErrorsForJobCommand(locator, id);
            return base.ExecuteCommand<IEnumerable<MessageModel>>(query);
        }
        #endregion // LogMessages

        #region Private Jobs Methods
        private IList<JobModel> GetAllJobsCommand(IRepositoryLocator locator, String server, int limit, int offset, DateTime from, DateTime to)
        {
            DetachedCriteria criteria = DetachedCriteria.For<JobModel>();
            // BuildLimit adds restrictions to the criteria it is given and returns that same
            // object.
            criteria = BuildLimit(criteria, server, limit, offset, from, to);
            return locator.FindAll<JobModel>(criteria).ToList<JobModel>();
        }
        private IList<JobModel> GetAllJobsByTypeCommand(IRepositoryLocator locator, Type type, string server, int limit, int offset, DateTime from, DateTime to)
        {
            // DetachedCriteria.For(type) queries whatever mapped type was resolved, while the rows
            // are still read back as JobModel.
            DetachedCriteria criteria = DetachedCriteria.For(type);
            criteria = BuildLimit(criteria, server, limit, offset, from, to);
            return locator.FindAll<JobModel>(criteria).ToList<JobModel>();
        }
        private IList<JobModel> GetAllJobsForProcessingHostCommand(IRepositoryLocator locator, String host, int limit, int offset, DateTime from, DateTime to)
        {
            DetachedCriteria criteria = DetachedCriteria.For<JobModel>();
            criteria.Add(Restrictions.Eq("ProcessingHost", host));
            // String.Empty keeps BuildLimit from adding a Server restriction on top of the host
            // filter.
            criteria = BuildLimit(criteria, String.Empty, limit, offset, from, to);

            return locator.FindAll<JobModel>(criteria).ToList<JobModel>();
        }
        private JobModel GetJobCommand(IRepositoryLocator locator, String id)
        {
            DetachedCriteria criteria = DetachedCriteria.For(typeof(JobModel));
            criteria.Add(Restrictions.Eq("ID", new Guid(id)));
            return locator.FindOne<JobModel>(criteria);
        }
        private JobResultModel GetJobResultCommand(IRepositoryLocator locator, string id)
        {
            DetachedCriteria criteria = DetachedCriteria.For(typeof(JobResultModel));
            criteria.Add(Restrictions.Eq("JobId", new Guid(id)));
            return locator.FindOne<JobResultModel>(criteria);
        }
        private void CreateJobCommand(IRepositoryLocator locator, JobModel job)
        {
            locator.SaveOrUpdate<JobModel>(job);
        }
        private void UpdateJobCommand(IRepositoryLocator locator, JobModel job)
        {
            locator.Update<JobModel>(job);
        }
        private void CreateJobResultCommand(IRepositoryLocator locator, JobResultModel jobResult)
        {
            locator.SaveOrUpdate<JobResultModel>(jobResult);
        }
        private void UpdateJobResultCommand(IRepositoryLocator locator, JobResultModel jobResult)
        {
            locator.Update<JobResultModel>(jobResult);
        }
        private IEnumerable<Change> GetAllChangesForJobCommand(IRepositoryLocator locator, string id)
        {
            JobModel job = GetJobCommand(locator, id);
            if (job != null)
                return job.Changes;
            return null;
        }
        private ServerSummary ServerSummaryCommand(IRepositoryLocator locator, string server, Type type)
        {
            DetachedCriteria criteria = DetachedCriteria.For(type);
            // The return value can be ignored because BuildLimit changes the criteria in place.
            BuildLimit(criteria, server, -1, -1, new DateTime(), new DateTime());

            // Grouping by State happens in LINQ on the FindAll result, after the matching jobs
            // have been fetched.
            var grouped = locator.FindAll<JobModel>(criteria).GroupBy(j => j.State).Select(j => new { State = j.Key, Count = j.Count() });

            ServerSummary summary = new ServerSummary();
            summary.Name = server;
            // For example, groups of 3 and 2 jobs give TotalJobs 5 and two entries in
            // JobStateTotals.
            summary.TotalJobs = grouped.Sum(j => j.Count);

            foreach (var g in grouped.ToList())
            {
                // GroupBy yields each state once, so Add never meets a duplicate key here.
                summary.JobStateTotals.Add(g.State, g.Count);
            }

            return summary;
        }
        /// <summary>
        /// -1 and default(DateTime) mean no restriction. For example, limit 20 and offset 40 return
        /// the third page of 20. Both date bounds are inclusive (Ge and Le). The server value is
        /// passed to InsensitiveLike unchanged, so without % wildcards from the caller it must
        /// match the whole Server value, ignoring case.
        /// </summary>
        private DetachedCriteria BuildLimit(DetachedCriteria criteria, string server, int limit, int offset, DateTime from, DateTime to)
        {
            if (limit > -1) criteria.SetMaxResults(limit);
            if (offset > -1) criteria.SetFirstResult(offset);
            if (from != new DateTime()) criteria.Add(Restrictions.Ge("CreatedAt", from));
            if (to != new DateTime()) criteria.Add(Restrictions.Le("CreatedAt", to));
            if (!String.IsNullOrEmpty(server)) criteria.Add(Restrictions.InsensitiveLike("Server", server));

            return criteria;
        }
        #endregion // Private Jobs Methods
        #region Private LogMessages Methods
        private bool CreateLogMessage(IRepositoryLocator locator, MessageModel message)
        {
            // Any exception from Save is caught here and turned into false, so it never reaches
            // ExecuteCommand.
            try
            {
                locator.Save<MessageModel>(message);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private IEnumerable<MessageModel> GetErrorsForJobCommand(IRepositoryLocator locator, string id)
        {
            Guid jobId = new Guid(id);
            // The Where is deferred, so the job id and Error level filter runs only when the
            // caller enumerates the result, after ExecuteCommand has returned.
            IEnumerable<MessageModel> messages = locator.FindAll<MessageModel>()
                .Where(j => j.JobId == jobId && j.Level == DatabaseLogLevel.Error);

            return messages;
        }
        #endregion // Private LogMessages Methods
    } // JobDatabaseService
} // LORVIVIO.Pipeline.Automation.Database.Server.Services
