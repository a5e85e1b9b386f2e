/*
 * Copies the state of jobs and job results reported by the automation server hosts into the job
 * database. The constructor first connects a database consumer for the local server, retrying
 * until construction succeeds, and then builds the client pool from the services manifest. Each
 * Update rebuilds that pool and asks every reachable host for its task statuses. It inserts jobs
 * and results not yet stored and writes back jobs whose fields differ, together with their change
 * history. For each newly stored result it fetches the job's job.ulog from the host's file
 * transfer service and stores the error-level messages against the job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Automation.Database.Common;
using LORVIVIO.Pipeline.Automation.Database.Common.Extensions;
using LORVIVIO.Pipeline.Automation.Database.Consumers;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs;
using System.Xml.Linq;
using System.IO;
using System.ServiceModel;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Tasks
{
    /// <summary>
    /// Database Manager - client service
    /// </summary>
    public class DatabaseManagerTask : TaskBase, IDisposable
    {
        #region Constants

        private static readonly String NAME = "Database Manager";
        private static readonly String DESC = "Database Manager monitoring task.";

        #endregion

        #region Properties

        /// <summary>
        /// List of automation clients
        /// </summary>
        private IDictionary<string, AutomationAdminConsumer> Clients { get; set; }

        /// <summary>
        /// Job database consumer
        /// </summary>
        private JobDatabaseConsumer Consumer { get; set; }

        #endregion

        #region Constructor(s)

        public DatabaseManagerTask(CommandOptions options)
            : base(NAME, DESC, CapabilityType.DatabaseManager, options)
        {
            // List of known server hosts, read from the current automation services manifest
            string servicesFilename = this.GetAutomationServicesFile();

            // Instantiate a consumer
            IJobConfig config = new JobConfig(options.Branch);
            IServer server = config.Servers["local"];
		    // The loop repeats until a JobDatabaseConsumer is constructed without throwing; each
		    // failure is logged as a warning, and the constructor does not continue until one
		    // succeeds.
		    while (true)
		    {
                try
                {
                    Consumer = new JobDatabaseConsumer(server);
                    break;
                }
                catch (Exception e)
                {
                    Log.WarningCtx(LOG_CTX, e.ToString());
                }
		    }
            
            // Clients is first filled here; Update replaces the whole pool again on every call.
            UpdateClients();
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
        }

        #endregion

        #region LORVIVIO.Pipeline.Automation.Common.Tasks.ITask Implementation

        /// <summary>
        /// Return the task status (for the automation service HTML page).
        /// </summary>
        /// <returns></returns>
        public override TaskStatus Status()
        {
            return new TaskStatus(this);
        }

        /// <summary>
        /// Define the notification data file for EmailNotification thread
        /// </summary>
        /// <returns></returns>
        public override String GetNotificationDataFile()
        {
            return String.Empty;
        }

        /// <summary>
        /// Updating the Database
        /// </summary>
        public override void Update()
        {
            // Update the clients in case new client server hosts get added
            UpdateClients();

            // Iterate over and update the database
            foreach (var host in Clients)
            {
                // The file transfer endpoint is derived from the reporting host's name with a
                // fixed port and path: host build01 gives a net.tcp endpoint on build01, port
                // 7010, service FileTransfer.svc.
                string serviceFolder = string.Format("net.tcp://{0}:7010/FileTransfer.svc", host.Value.ServiceConnection.Host);
                Uri endPointAddress = new Uri(serviceFolder);
                FileTransferServiceConsumer fileTransferConsumer = new FileTransferServiceConsumer(Options.Config, endPointAddress);

                // Monitor returns that host's task statuses, and jobs and results are then
                // reconciled task by task.
                IEnumerable<TaskStatus> tasks = host.Value.Monitor();
                foreach (var task in tasks)
                {
                    foreach (var job in task.Jobs)
                    {
                        // Model none - ignore
                        if (job.ID == Guid.Empty || job.Trigger.TriggerId == Guid.Empty)
                            continue;

                        JobModel model = Consumer.GetJob(job.ID);
                        // A job not yet in the database is converted, tagged with the reporting
                        // host and inserted; continue skips the comparison, so the first insert
                        // records no change history.
                        if (model == null)
                        {
                            model = job.Convert();
                            model.Server = host.Value.ServiceConnection.Host;
                            Consumer.CreateJob(model);
                            continue;
                        }

                        JobModel newModel = job.Convert();
                        // Both models get the reporting host before comparing, so the comparison
                        // sees the same server on both sides, and the written record carries the
                        // latest host.
                        newModel.Server = model.Server = host.Value.ServiceConnection.Host;

                        List<Change> changes = model.DetailedCompare(newModel);
                        if (changes.Count() > 0)
                        {
                            // New changes go first and the stored history follows: 2 new changes
                            // and 3 stored ones give a list of 5 saved on the new model. Nothing
                            // is written when no field differs.
                            if (model.Changes == null)
                                model.Changes = new List<Change>();
                            changes.AddRange(model.Changes);
                            newModel.Changes = changes;

                            Consumer.UpdateJob(newModel);
                            LogFactory.ApplicationLog.Message("Changes {0}", changes.Count());
                        }
                        
                    }

                    foreach (var jobResult in task.JobResults)
                    {
                        // Results are matched to stored records by the job ID they belong to.
                        LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults.JobResultModel model =
                            Consumer.GetJobResult(jobResult.JobId);

                        if (model == null)
                        {
                            LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults.JobResultModel newJobResult = jobResult.Convert();
                            Consumer.CreateJobResult(newJobResult);

                            // Check for Ulog file for messages
                            IJob parentJob = task.Jobs.Where(j => j.ID == newJobResult.JobId).FirstOrDefault();
                            if (parentJob != null)
                            {
                                byte[] fileMD5 = FileMD5.Empty;
                                // DownloadFile reports whether the host has a job.ulog for this
                                // job; the file is then read from the local client directory for
                                // that job.
                                bool fileExists = fileTransferConsumer.DownloadFile(parentJob, "job.ulog", "job.ulog", out fileMD5);
                                if (fileExists == true)
                                {
                                    string directory = fileTransferConsumer.GetClientFileDirectory(parentJob);
                                    directory = Path.Combine(directory, "job.ulog");
                                    XDocument xmlDoc = XDocument.Load(directory);
                                    // Only error-level messages are kept, with timestamps
                                    // converted to UTC, and they are written in one batch only
                                    // when at least one exists.
                                    IEnumerable<UniversalLogFileBufferedMessage> errors = UniversalLogFile.GetMessageList(xmlDoc).Where(m => m.Level == LogLevel.Error);
                                    IList<MessageModel> messages = new List<MessageModel>();
                                    foreach (UniversalLogFileBufferedMessage message in errors)
                                    {
                                        MessageModel messageModel = new MessageModel(parentJob.ID, message.Timestamp.ToUniversalTime(), message.Level, message.Context, message.Message);
                                        messages.Add(messageModel);
                                    }

                                    if (messages.Any())
                                    {
                                        Consumer.CreateLogMessageFromList(messages);
                                    }
                                }
                            }
                            continue;
                        }

                        LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults.JobResultModel newModel = jobResult.Convert();
                        // Unlike jobs, a changed result stores only the differences found now,
                        // without earlier history, and it is written only when something differs.
                        List<Change> changes = model.DetailedCompare(newModel);
                        newModel.Changes = changes;

                        if (changes.Count() > 0)
                        {
                            LogFactory.ApplicationLog.Warning("Result for Job ID {0} is being updated. Results shouldn't change is this correct?", jobResult.JobId);
                            Consumer.UpdateJobResult(newModel);
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Method(s)

        private string GetAutomationServicesFile()
        {
            // $(toolsroot) is expanded through the task branch's environment, giving
            // toolsroot/etc/automation/AutomationServices.xml.
            string servicesFilename = Path.Combine("$(toolsroot)", "etc", "automation", "AutomationServices.xml");
            servicesFilename = Options.Branch.Environment.Subst(servicesFilename);
            return servicesFilename;
        }

        /// <summary>
        /// Update the client pool.
        /// </summary>
        private void UpdateClients()
        {
            string servicesFilename = GetAutomationServicesFile();
            XDocument doc = XDocument.Load(servicesFilename);
            
            // The pool is replaced wholesale, so a host dropped from the manifest, or unreachable
            // this cycle, is absent until a later call connects to it.
            Clients = new Dictionary<string, AutomationAdminConsumer>();
            foreach (var service in doc.Descendants("Service"))
            {
                try
                {
                    // Each Service element's ServerHost value gets /automation.svc appended, and
                    // the consumer is keyed by the host part of the resulting address alone,
                    // without scheme or port.
                    string serviceUri = String.Format("{0}/{1}",
                        service.Element("ServerHost").Value, "automation.svc");
                    Log.Message("Connecting to server {0}", serviceUri);
                    Uri serviceAddress = new Uri(serviceUri);
                    AutomationAdminConsumer consumer = new AutomationAdminConsumer(serviceAddress);
                    // Calling Monitor once checks that the host answers. Any exception here is
                    // logged as a warning and that service is skipped; this includes a missing
                    // ServerHost element and a second service on the same host, which makes Add
                    // throw.
                    consumer.Monitor(); // Test connection
                    Clients.Add(serviceAddress.Host, consumer);
                }
                catch (Exception e)
                {
                    Log.WarningCtx(LOG_CTX, e.ToString());
                }
            }
        }

        #endregion
    }

} // LORVIVIO.Pipeline.Automation.ServerHost.Tasks namespace
