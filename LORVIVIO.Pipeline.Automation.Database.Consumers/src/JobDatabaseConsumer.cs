/*
 * A client proxy for a remote job database service that forwards each call to the Channel
 * inherited from ConfigAwareClient and returns its result unchanged. Overloads that take a Guid,
 * Type or DateTime turn it into a string: Guid.ToString(), AssemblyQualifiedName, or UTC sortable
 * text. They then call the string overload, which makes the single channel call. Every method
 * wraps its body in a try/catch that rethrows, so service and channel exceptions reach the caller.
 * The endpoint comes either from service host configuration or from an explicit binding and
 * address given at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel.Channels;
using LORVIVIO.Pipeline.Automation.Database.Common.ServiceContract;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Stats;
using LORVIVIO.Services.Common.Clients;

namespace LORVIVIO.Pipeline.Automation.Database.Consumers
{
    /// <summary>
    /// Implements IJobDatabaseService itself, so callers can hold this client behind the same
    /// interface the service exposes, with every member reaching the remote side through the
    /// inherited Channel.
    /// </summary>
    public class JobDatabaseConsumer : ConfigAwareClient<IJobDatabaseService>, IJobDatabaseService
    {
        #region Constructors

        /// <summary>
        /// Constructor that takes the service to connect to into account.
        /// </summary>
        /// <param name="config"></param>
        public JobDatabaseConsumer(LORVIVIO.Configuration.Services.IServiceHostConfig config)
            : base(config)
        {
        }

        /// <summary>
        /// Builds the client from an explicit WCF binding and endpoint address, passed straight to
        /// the base constructor instead of being read from service host configuration.
        /// </summary>
        public JobDatabaseConsumer(Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        #endregion

        #region Job Methods
        /// <summary>
        /// The defaults (empty server, limit and offset of -1) are sent unchanged; this client does
        /// no paging or filtering itself, so the service decides what they mean.
        /// </summary>
        public IList<JobModel> GetAllJobs(string server = "", int limit = -1, int offset = -1)
        {
            try
            {
                return Channel.GetAllJobs(server, limit, offset);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IList<JobModel> GetAllJobsByType(string type, string server = "", int limit = -1, int offset = -1)
        {
            try
            {
                return Channel.GetAllJobsByType(type, server, limit, offset);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the type's assembly-qualified name (namespace, type name, assembly name, version,
        /// culture and public key token), so stored type strings must be in that exact form to
        /// match; a null type throws NullReferenceException, which the catch rethrows.
        /// </summary>
        public IList<JobModel> GetAllJobsByType(Type type, string server = "", int limit = -1, int offset = -1)
        {
            try
            {
                return Channel.GetAllJobsByType(type.AssemblyQualifiedName, server, limit, offset);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IList<JobModel> GetAllJobsForProcessingHost(string host, int limit = -1, int offset = -1)
        {
            try
            {
                return Channel.GetAllJobsForProcessingHost(host, limit, offset);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public JobModel GetJob(String id)
        {
            try
            {
                return Channel.GetJob(id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Guid.ToString() with no format gives the hyphenated 36-character form, so this overload
        /// and the string one find the same job only if the service stores ids in that form.
        /// </summary>
        public JobModel GetJob(Guid id)
        {
            try
            {
                return Channel.GetJob(id.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IEnumerable<Change> GetAllChangesForJob(string id)
        {
            try
            {
                return Channel.GetAllChangesForJob(id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IEnumerable<Change> GetAllChangesForJob(Guid id)
        {
            try
            {
                // Calls the string overload rather than the channel, so a failure passes through
                // two try/catch blocks, both of which rethrow.
                return GetAllChangesForJob(id.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool CreateJob(JobModel job)
        {
            try
            {
                return Channel.CreateJob(job);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool UpdateJob(JobModel job)
        {
            try
            {
                return Channel.UpdateJob(job);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region JobResult Methods

        public bool CreateJobResult(JobResultModel jobResult)
        {
            try
            {
                return Channel.CreateJobResult(jobResult);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        public bool UpdateJobResult(JobResultModel jobResult)
        {
            try
            {
                return Channel.UpdateJobResult(jobResult);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same Guid-to-string conversion as GetJob(Guid), then lets the string overload
        /// make the channel call.
        /// </summary>
        public JobResultModel GetJobResult(Guid id) 
        {
            try
            {
                return GetJobResult(id.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        public JobResultModel GetJobResult(string id)
        {
            try
            {
                return Channel.GetJobResult(id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Stat Methods

        /// <summary>
        /// ToUniversalTime treats a DateTime whose Kind is Unspecified as local time. The "s"
        /// format writes no zone suffix and drops fractional seconds, so an instant of 12:30:15.750
        /// UTC goes out as ...T12:30:15.
        /// </summary>
        public IList<JobModel> GetAllJobsByDate(DateTime from, DateTime to, string server = "", int limit = -1, int offset = -1)
        {
            try
            {
                // Both dates go to UTC before formatting, so the same moment gives the same text
                // whatever the caller's time zone. The sortable format with the invariant
                // culture keeps the text independent of the calling machine's culture settings.
                return GetAllJobsByDate(from.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture), to.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture), server, limit, offset);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IList<JobModel> GetAllJobsByDate(string from, string to, string server = "", int limit = -1, int offset = -1)
        {
            try
            {
                return Channel.GetAllJobsByDate(from, to, server, limit, offset);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Formats the dates itself and calls the all-string overload directly, without going
        /// through the string-type DateTime overload, so a change to the date format must be made
        /// in both DateTime overloads and in GetAllJobsByDate.
        /// </summary>
        public IList<JobModel> GetAllJobsByDateAndType(Type type, DateTime from, DateTime to, string server = "", int limit = -1, int offset = -1)
        {
            try
            {
                return GetAllJobsByDateAndType(type.AssemblyQualifiedName, from.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture), to.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture), server, limit, offset);
            } 
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IList<JobModel> GetAllJobsByDateAndType(String typeStr, DateTime from, DateTime to, string server = "", int limit = -1, int offset = -1)
        {
            try
            {
                return GetAllJobsByDateAndType(typeStr, from.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture), to.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture), server, limit, offset);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Final hop for the three GetAllJobsByDateAndType overloads. The from and to strings go to
        /// the service exactly as given, so direct callers must supply them in whatever form the
        /// service parses.
        /// </summary>
        public IList<JobModel> GetAllJobsByDateAndType(String typeStr, string from, string to, string server = "", int limit = -1, int offset = -1)
        {
            try
            {
                return Channel.GetAllJobsByDateAndType(typeStr, from, to, server, limit, offset);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts the Type to its assembly-qualified name, as GetAllJobsByType(Type) does, so
        /// stats and job lists key on the same type string.
        /// </summary>
        public ServerSummary GetJobStats(string server, Type type)
        {
            try
            {
                return GetJobStats(server, type.AssemblyQualifiedName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ServerSummary GetJobStats(string server, string typeStr)
        {
            try
            {
                return Channel.GetJobStats(server, typeStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Log Methods

        public bool CreateLogMessage(MessageModel logMessage)
        {
            try
            {
                return Channel.CreateLogMessage(logMessage);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the whole collection in one service call instead of calling CreateLogMessage per
        /// message, and the single bool result covers the batch.
        /// </summary>
        public bool CreateLogMessageFromList(IEnumerable<MessageModel> logMessages)
        {
            try
            {
                return Channel.CreateLogMessageFromList(logMessages);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts the Guid with the default ToString() format and forwards to the string
        /// overload.
        /// </summary>
        public IEnumerable<MessageModel> GetErrorsForJob(Guid id)
        {
            try
            {
                return GetErrorsForJob(id.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IEnumerable<MessageModel> GetErrorsForJob(String id)
        {
            try
            {
                return Channel.GetErrorsForJob(id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
