using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Bug;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Labels;
using LORVIVIO.Pipeline.Automation.Common.Notifications;
using LORVIVIO.Pipeline.Automation.Common.Notifications.Alerts;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Common.Utils;
using LORVIVIO.SourceControl.Perforce;
using System.Threading.Tasks;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.IO;

namespace LORVIVIO.Pipeline.Automation.Common.Tasks
{
    /// <summary>
    /// Represents a dispatchable task.
    /// </summary>
    public abstract class TaskBase : ITask
    {
        #region Constants

        /// <summary>
        /// Standard log context for the automation tasks.
        /// </summary>
        protected static readonly string LOG_CTX = "Task";
        private static readonly string TASK_STOPPED = "( *STOPPED* )";
        /// <summary>
        /// The paramter name for telling a task whether the triggering is allowed to sync the tools config.
        /// </summary>
        public static readonly string PARAM_AUTO_SYNC_TOOLS_CONFIG = "Auto Sync Tools Config";
        /// <summary>
        /// The paramter name for telling a task whether the triggering is allowed to sync the content tree.
        /// </summary>
        public static readonly string PARAM_AUTO_SYNC_CONTENT_TREE = "Auto Sync Content Tree";
        /// <summary>
        /// The paramter name for telling a task the username it should use for Bugstar logins.
        /// </summary>
        public static readonly string PARAM_BUGSTAR_LOGIN_USERNAME = "Bugstar Login Username";
        /// <summary>
        /// The paramter name for telling a task the password it should use for Bugstar logins.
        /// </summary>
        public static readonly string PARAM_BUGSTAR_LOGIN_PASSWORD = "Bugstar Login Password";
        /// <summary>
        /// The paramter name for telling a task the domain it should use for Bugstar logins.
        /// </summary>
        public static readonly string PARAM_BUGSTAR_LOGIN_DOMAIN = "Bugstar Login Domain";
        /// <summary>
        /// The paramter name for telling a task what priority the tasks jobs should be created at.
        /// </summary>
        public static readonly string PARAM_TASK_PRIORITY = "Task Priority";
        /// <summary>
        /// The paramter name for telling a task weather to sync dispatch, defaults to true
        /// </summary>
        public static readonly string PARAM_SYNC_DISPATCH = "Sync Dispatch";

        #endregion // Constants

        #region Properties
        /// <summary>
        /// The name of the task.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// A string description of the task.
        /// </summary>
        public String Description { get; private set; }

        /// <summary>
        /// The role for this task to perform
        /// </summary>
        public CapabilityType Role { get; private set; }        

        /// <summary>
        /// The priority of the task.
        /// </summary>
        public TaskPriority Priority { get; private set; }

        /// <summary>
        /// Configuration for the task.
        /// </summary>
        public IConfig Config { get; private set; }

        /// <summary>
        /// List of jobs that have been assigned to this task.
        /// </summary>
        public IEnumerable<IJob> Jobs
        {
            get
            {
                IJob[] jobs;
                // A snapshot is copied under the lock so callers can enumerate without holding the
                // queue lock or seeing it change underneath them.
                lock (m_Jobs)
                {
                    jobs = new IJob[m_Jobs.Count];
                    m_Jobs.Select(j => j.Value).ToArray().CopyTo(jobs, 0);                    
                }                
                return jobs;
            }
        }

        /// <summary>
        /// List of jobs that have been assigned to this task that are
        /// still pending to be sent out.
        /// </summary>
        public IEnumerable<IJob> PendingJobs
        {
            get
            {
                return Jobs
                .Where(j => (JobState.Pending == j.State));
            }
        }

        /// <summary>
        /// List of jobs that have been assigned to this task that have
        /// not completed.
        /// </summary>
        public IEnumerable<IJob> OutstandingJobs
        {
            get
            {
                return Jobs
                .Where(j => (JobState.Pending == j.State ||
                                JobState.Assigned == j.State));
            }
        }

        /// <summary>
        /// List of job results collected by this task.
        /// </summary>
        public IEnumerable<IJobResult> JobResults
        {
            get
            {
                IJobResult[] jobResults;
                // The results are copied under the lock for the same reason as Jobs; callers get a
                // fixed array.
                lock (m_JobResults)
                {
                    jobResults = new IJobResult[m_JobResults.Count];
                    m_JobResults.CopyTo(jobResults, 0);
                }
                return jobResults;
            }
        }

        /// <summary>
        /// The filename the task is serialising its state to.
        /// </summary>
        public String Filename { get; private set; }

        /// <summary>
        /// The automation log
        /// </summary>
        protected IUniversalLog Log { get; private set; }

        public IEnumerable<IEmailRecipient> EmailRecipients
        {
            get
            {
                return m_EmailRecipients;
            }
        }

        public IEnumerable<IBugRecipient> BugRecipients
        {
            get
            {
                return m_BugRecipients;
            }
        }

        public IEnumerable<TaskLabel> TaskLabels { get; private set; }

        protected CommandOptions Options { get; private set; }

        public IDictionary<String, Object> Parameters { get; protected set; }

        public IDictionary<String, EmailRedirect> EmailRedirects
        {
            get
            {
                return m_EmailRedirects;
            }
        }

        public TaskState TaskState { get; protected set; }

        private byte[] LabelFileMd5 { get; set; }

        /// <summary>
        /// The pending jobs for this task.
        /// </summary>
        protected PriorityQueue<JobPriority, IJob> m_Jobs;

        protected ICollection<IJobResult> m_JobResults;

        /// <summary>
        /// The recipients for this task to notify
        /// </summary>
        private IEnumerable<IEmailRecipient> m_EmailRecipients;

        /// <summary>
        /// The recipients for bugs when the job state is not complete.
        /// </summary>
        private IEnumerable<IBugRecipient> m_BugRecipients;

        private IDictionary<String, EmailRedirect> m_EmailRedirects;

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// TaskBase Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="role"></param>
        /// <param name="options"></param>
        public TaskBase(String name, String description, CapabilityType role, CommandOptions options)
        {
            this.TaskState = TaskState.Unknown;
            this.Name = name;
            this.Description = description;
            this.Role = role;
            this.Config = options.Config;
            this.m_Jobs = new PriorityQueue<JobPriority, IJob>(new JobPriorityComparer());
            this.m_JobResults = new List<IJobResult>();
            // State lives under the tools config in automation\local, named after the task, for
            // example Builder.xml.
            this.Filename = Path.Combine(this.Config.ToolsConfig, "automation", "local", String.Format("{0}.xml", this.Name));
            // Logging is set up here, so every task constructed does it again.
            LogFactory.Initialize(null, true);
            this.Log = LogFactory.CreateUniversalLog(this.Name);
            this.m_EmailRecipients = new List<IEmailRecipient>();
            this.m_EmailRedirects = new Dictionary<String, EmailRedirect>();
            this.m_BugRecipients = new List<IBugRecipient>();
            this.Options = options;
            this.Parameters = new Dictionary<String, Object>();
            this.Priority = TaskPriority.Normal;
            this.TaskLabels = new List<TaskLabel>();
            this.LabelFileMd5 = null;
        }
        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Update the current state of the task.
        /// </summary>
        public abstract void Update();

        /// <summary>
        /// Indicates the task's current status (one of statuscodes enumeration).
        /// </summary>
        public abstract TaskStatus Status();

        public virtual void Start()
        {
            this.TaskState = TaskState.Active;
            // Removes the stopped marker from the console title, turning for example a title
            // holding the role followed by the marker back into the bare role.
            Console.Title = Console.Title.Replace(String.Format("{0}{1}", this.Role, TASK_STOPPED), this.Role.ToString());

            Console.BackgroundColor = ConsoleColor.Black;
        }

        public virtual void Stop()
        {
            this.TaskState = TaskState.Inactive;

            // The marker is removed first so that a second Stop does not append it twice to a
            // title that already carries it.
            Console.Title = Console.Title.Replace(String.Format("{0}{1}", this.Role, TASK_STOPPED), this.Role.ToString());
            // Replace affects every occurrence of the role name in the title, not just the first.
            Console.Title = Console.Title.Replace(this.Role.ToString(), String.Format("{0}{1}", this.Role, TASK_STOPPED));            
        }

        #endregion // Controller Methods

        #region IEnqueueable Interface Methods

        /// <summary>
        /// Add a Job to the processing queue; update Task status.
        /// </summary>
        /// <param name="job"></param>
        public virtual void EnqueueJob(IJob job)
        {
            lock (m_Jobs)
            {
                this.m_Jobs.Enqueue(job.Priority, job);
            }
        }

        /// <summary>
        /// Add the provided results to the collection of job results
        /// </summary>
        /// <param name="job"></param>
        /// <param name="jobResults"></param>
        public virtual void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            lock (m_JobResults)
            {
                foreach (IJobResult jr in jobResults)
                {
                    this.m_JobResults.Add(jr);
                }
            }
        }

        /// <summary>
        /// Send out all job alert notifications, including:
        ///     - Job assigned
        ///     - Before a host starts processing the job
        /// </summary>
        /// <param name="job"></param>
        public virtual void SendPreJobNotifications(IJob job, Uri workerUri, Guid workerGuid)
        {
            LoadNotificationData();

            String extraInfo = String.Empty;
            IEnumerable<String> triggeringFiles = TriggerHelper.TriggeringFiles(job.Trigger);
            FileMapping[] triggeringFileMappings = new FileMapping[0];
            if (triggeringFiles.Any())
            {
                using (P4 p4 = Config.Project.SCMConnect())
                {
                    if (p4 != null)
                        triggeringFileMappings = FileMapping.Create(p4, triggeringFiles.ToArray());
                }
            }

            List<IEmailRecipient> sendList = new List<IEmailRecipient>();
            foreach (IEmailRecipient notificationRecipient in EmailRecipients)
            {
                if (NotificationRequired(job, notificationRecipient, triggeringFileMappings))
                    sendList.Add(notificationRecipient);
            }
            if (sendList.Count > 0)
                PreJobEmailNotification(sendList, job, workerUri, workerGuid);
        }

        /// <summary>
        /// Sends notification that a job has been assigned to a worker.
        /// </summary>
        /// <param name="job"></param>
        public virtual void SendAssignedJobNotifications(IJob job, Uri workerUri, Guid workerGuid)
        {
            LoadNotificationData();

            String extraInfo = String.Empty;
            IEnumerable<String> triggeringFiles = TriggerHelper.TriggeringFiles(job.Trigger);
            FileMapping[] triggeringFileMappings = new FileMapping[0];
            if (triggeringFiles.Any())
            {
                using (P4 p4 = Config.Project.SCMConnect())
                {
                    if (p4 != null)
                        triggeringFileMappings = FileMapping.Create(p4, triggeringFiles.ToArray());
                }
            }

            List<IEmailRecipient> sendList = new List<IEmailRecipient>();
            foreach (IEmailRecipient notificationRecipient in EmailRecipients)
            {
                if (NotificationRequired(job, notificationRecipient, triggeringFileMappings))
                    sendList.Add(notificationRecipient);
            }
            if (sendList.Count > 0)
                AssignedJobEmailNotification(sendList, job, workerUri, workerGuid);
        }

        /// <summary>
        /// Send out all job alert notifications, including:
        /// 	- Job Completed.
        /// 	- Job Error (Errors state).
        /// </summary>
        /// <param name="job"></param> 
        public virtual void SendPostJobNotifications(IJob job, IEnumerable<IJobResult> jobResults, Uri workerUri, Guid workerGuid, String logFilename)
        {
            LoadNotificationData();            

            FileMapping[] triggeringFileMappings = new FileMapping[0];
            IEnumerable<String> triggeringFiles = TriggerHelper.TriggeringFiles(job.Trigger);
            // Unlike the pre-job and assigned paths, this connects to source control even when the
            // trigger has no files.
            using (P4 p4 = Config.Project.SCMConnect())
            {
                if (p4 != null)
                    triggeringFileMappings = FileMapping.Create(p4, triggeringFiles.ToArray());
            }

            List<IEmailRecipient> sendList = new List<IEmailRecipient>();
            foreach (IEmailRecipient notificationRecipient in EmailRecipients)
            {
                if (NotificationRequired(job, notificationRecipient, triggeringFileMappings))
                    sendList.Add(notificationRecipient);
            }

            try
            {
                // Bugs are filed before the email so the email can list their IDs; a null result
                // means no bugs were filed or bug creation failed.
                IEnumerable<UInt32> bugIds = PostJobBugNotification(job, jobResults, workerUri, workerGuid, logFilename);
                PostJobEmailNotification(sendList, bugIds, job, jobResults, workerUri, workerGuid, logFilename);
            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                foreach (IEmailRecipient recipient in sendList)
                {
                    builder.Append(String.Format("Name :{0}", recipient.Name));
                    builder.Append(String.Format("Email :{0}", recipient.Email));
                }
                // The names and emails built above are not passed to the log; the send list itself
                // is.
                Log.ToolExceptionCtx(LOG_CTX, ex, "Error sending post job notification to ", sendList);
            }
        }

        /// <summary>
        /// Whether a JobPostNotification is required for the given job.  By
        /// default we always post-job notifications.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public virtual bool PostJobNotificationRequired(IJob job)
        {
            return true;
        }

        /// <summary>
        /// Set the provided job as the current one
        /// </summary>
        /// <param name="job"></param>
        public virtual void SetCurrentJob(IJob job)
        {
        }

        public virtual void Load()
        {
            Log.MessageCtx(LOG_CTX, "Loading state from {0}.", Filename);
            try
            {
                // With no saved state file the task starts Active straight away instead of keeping
                // the Unknown state set in the constructor.
                if (!File.Exists(Filename))
                {                    
                    Start();
                    return;
                }

                XDocument xmlDoc = XDocument.Load(Filename);
                // The type attribute is read but not used; the call still throws when the root has
                // no type attribute, which sends the load to the catch block and leaves jobs and
                // state unloaded.
                String type = ((System.Collections.IEnumerable)xmlDoc.Root.XPathEvaluate("/Task/@type")).Cast<XAttribute>().First().Value;

                // Results, jobs and state are read in this order; an exception part way through
                // keeps whatever was already loaded and is only logged.
                LoadJobResults(xmlDoc);
                LoadJobs(xmlDoc);
                LoadState(xmlDoc);
            }
            catch (Exception ex)
            {
                Log.ToolExceptionCtx(LOG_CTX, ex, "Error deserialising status from disk: {0}.", Filename);
            }
        }

        public virtual void Save()
        {
            Log.MessageCtx(LOG_CTX, "Saving state to {0}.", Filename);

            try
            {
                XDocument xmlDoc = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "yes"),
                    new XElement("Task",
                        new XAttribute("name", this.Name),
                        new XAttribute("type", this.GetType().Name),
                        new XElement("State", this.TaskState.ToString()),
                        new XElement("Jobs", this.Jobs.Select(j => j.Serialise())),
                        new XElement("JobResults", this.JobResults.Select(jr => jr.Serialise()))
                    )
                );

                String dirName = Path.GetDirectoryName(this.Filename);
                if (!Directory.Exists(dirName))
                    Directory.CreateDirectory(dirName);
                // The lock is on the filename string, which only serialises writers that hold the
                // same string instance.
                lock (this.Filename)
                {
                    xmlDoc.Save(this.Filename);
                }
            }
            catch (Exception ex)
            {
                this.Log.ExceptionCtx(LOG_CTX, ex, "Error serialising status to disk: {0}.", this.Filename);
            }
        }

        public virtual bool Skip(Guid id)
        {
            IJob job = GetJob(id);
            if (job != null)
            {
                // Mark job as skipped 
                if (job.State == JobState.Pending)
                {
                    job.State = JobState.Skipped;
                    return true;
                }
                else
                {
                    this.Log.ErrorCtx(LOG_CTX, "Job ID {0} is already in state {1}", id, job.State.ToString());
                }

            }
            else
            {
                this.Log.ErrorCtx(LOG_CTX, "No job on task with ID {0}", id);
            }

            return false;
        }

        public virtual bool Prioritise(Guid id)
        {
            lock (m_Jobs)
            {
                // FirstOrDefault on a KeyValuePair yields a default pair whose Value is null when
                // no job matches, which the null check below relies on.
                KeyValuePair<JobPriority, IJob> jobValuePair = m_Jobs.Where(j => j.Value.ID == id).FirstOrDefault();
                IJob job = jobValuePair.Value;
                if (job != null)
                {
                    // The entry is removed and enqueued again because its queue position depends
                    // on the priority key it was added with; changing job.Priority alone would not
                    // move it.
                    m_Jobs.Remove(jobValuePair);
                    job.Priority = JobPriority.High;
                    this.m_Jobs.Enqueue(job.Priority, job);
                    return true;
                }
                else
                {
                    this.Log.ErrorCtx(LOG_CTX, "No job on task with ID {0}", id);
                }
            }
            
            return false;
        }

        /// <summary>
        /// Mark a job to be re-processed by the current task.
        /// </summary>
        /// <param name="id">Logical identifier of the job to reprocess.</param>
        /// <returns></returns>
        public virtual bool Reprocess(Guid id)
        {
            IJob job = GetJob(id);
            if (job != null)
            {
                // Mark job as pending
                if (job.State != JobState.Pending)
                    job.State = JobState.Pending;
                else
                {
                    this.Log.WarningCtx(LOG_CTX, "Job ID {0} is still pending.  Status has not been changed.", id);
                }
            }
            else
            {
                this.Log.ErrorCtx(LOG_CTX, "No job on task with ID {0}", id);
            }
            // Always returns false, even when the job was set back to Pending.
            return false;
        }

        /// <summary>
        /// Returns the notification data file for this automation task.
        /// This can be overridden in a derived class.  If it does not return
        /// null a task wide notification data file will be initialised.
        /// </summary>
        /// <returns></returns>
        public virtual String GetNotificationDataFile()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gets the label data file for this automation task.  
        /// This can be overridden in a derived class.  If it does not return
        /// null a task wide label data file will be initialised.
        /// </summary>
        /// <returns></returns>
        public virtual String GetLabelDataFile()
        {
            return String.Empty;
        }

        public virtual IJob GetSuitableJob(String machinename)
        {
            if ( !CanGetSuitableJob(machinename) )
                return null;

            lock (m_Jobs)
            {
                // Takes the first pending job in queue order, so higher priority jobs come first;
                // the job stays queued and its state is not changed here.
                return PendingJobs.FirstOrDefault();
            }
        }

        public virtual bool CanGetSuitableJob(String machinename)
        {
            if (this.TaskState != TaskState.Active)
            {
                Log.MessageCtx(LOG_CTX, "No Job given to host {0} as the task {1} is {2}", machinename, Name, this.TaskState);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Send alert email to AFD wrangler.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="exception"></param>
        /// <param name="summary"></param>
        /// <param name="detail"></param>
        public virtual void ExceptionAlert(ILog log, Exception exception, String summary = null, String detail = null)
        {
            LoadNotificationData();

            ICollection<String> additionalInformation = TaskAlertAdditionalInfo(ref summary, detail);

            List<IEmailRecipient> sendList = new List<IEmailRecipient>();
            foreach (IEmailRecipient notificationRecipient in EmailRecipients)
            {
                // Exception alerts ignore monitoring locations and go to every recipient whose
                // rule has OnExceptions.
                if (notificationRecipient.Rule.HasFlag(NotificationRule.OnExceptions))
                    sendList.Add(notificationRecipient);
            }

            if (sendList.Any())
            {
                ExceptionAlertNotification notification = new ExceptionAlertNotification(exception, log, this.Options, summary, additionalInformation);
                notification.Send(sendList, m_EmailRedirects);
            }
        }

        /// <summary>
        /// Send alert email to AFD wrangler.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="shutdownType"></param>
        /// <param name="summary"></param>
        /// <param name="detail"></param>
        public virtual void ShutdownAlert(ILog log, ShutdownType shutdownType, String summary = null, String detail = null)
        {
            LoadNotificationData();

            List<IEmailRecipient> sendList = new List<IEmailRecipient>();
            foreach (IEmailRecipient notificationRecipient in EmailRecipients)
            {
                if (notificationRecipient.Rule.HasFlag(NotificationRule.OnShutdown))
                    sendList.Add(notificationRecipient);
            }

            if (sendList.Any())
            {
                ICollection<String> additionalInformation = TaskAlertAdditionalInfo(ref summary, detail);
                ShutdownAlertNotification notification =
                    new ShutdownAlertNotification(log, this.Options, shutdownType, summary, additionalInformation);
                notification.Send(sendList, m_EmailRedirects);
            }
        }

        /// <summary>
        /// Send alert email to AFD wrangler.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="summary"></param>
        /// <param name="detail"></param>
        public virtual void StartupAlert(ILog log, String summary = null, String detail = null)
        {
            LoadNotificationData();

            List<IEmailRecipient> sendList = new List<IEmailRecipient>();
            foreach (IEmailRecipient notificationRecipient in EmailRecipients)
            {
                if (notificationRecipient.Rule.HasFlag(NotificationRule.OnStartup))
                    sendList.Add(notificationRecipient);
            }

            if (sendList.Any())
            {
                ICollection<String> additionalInformation = TaskAlertAdditionalInfo(ref summary, detail);
                StartupAlertNotification notification =
                    new StartupAlertNotification(log, this.Options, summary, additionalInformation);
                notification.Send(sendList, m_EmailRedirects);
            }
        }

        public virtual void GeneralAlert(ILog log, String summary = null, String detail = null, IEnumerable<String> extraNotificationRecipients = null)
        {
            LoadNotificationData();

            List<IEmailRecipient> sendList = new List<IEmailRecipient>();
            if (extraNotificationRecipients != null)
                foreach (String email in extraNotificationRecipients)
                {
                    // Extra recipients are built from plain addresses and are added ahead of the
                    // configured ones, with no check for duplicates.
                    IEmailRecipient notificationRecipientRecipient = new NotificationRecipient(email, null, NotificationRule.OnGeneralAlert);
                    sendList.Add(notificationRecipientRecipient);
                }

            foreach (IEmailRecipient notificationRecipient in EmailRecipients)
            {
                if (notificationRecipient.Rule.HasFlag(NotificationRule.OnGeneralAlert))
                    sendList.Add(notificationRecipient);
            }

            if (sendList.Any())
            {
                ICollection<String> additionalInformation = TaskAlertAdditionalInfo(ref summary, detail);
                GeneralAlertNotification notification =
                    new GeneralAlertNotification(log, this.Options, summary, additionalInformation);
                notification.Send(sendList, m_EmailRedirects);
            }
        }

        /// <summary>
        /// Loads the label information for this task from the log file it specifies
        /// </summary>
        public void LoadLabelData()
        {
            String labelDataFile = GetLabelDataFile();
            if (String.IsNullOrWhiteSpace(labelDataFile))
            {
                Log.MessageCtx(LOG_CTX, "No label file was specified.");
                return;
            }

            if (!File.Exists(labelDataFile))
            {
                Log.WarningCtx(LOG_CTX, "Label file does not exist ({0}).", labelDataFile);
                return;
            }

            byte[] md5 = LORVIVIO.Base.IO.FileMD5.ComputeMD5(labelDataFile);
            // The label file is parsed again only when its MD5 differs from the last loaded copy;
            // the first call always loads because the stored hash starts null.
            if (this.LabelFileMd5 == null || !LORVIVIO.Base.IO.FileMD5.Equal(this.LabelFileMd5, md5))
            {
                Log.MessageCtx(LOG_CTX, "Loading label file {0}", labelDataFile);

                // The hash is stored before parsing, so if parsing throws, the same unchanged file
                // will not be retried on the next call.
                this.LabelFileMd5 = md5;

                XDocument xmlDoc = XDocument.Load(labelDataFile);
                LoadLabels(xmlDoc);
            }
        }

        /// <summary>
        /// Loads the notification recipient information from an additional log file.
        /// Can be overriden in a derived class to specify a different log.
        /// </summary>
        public void LoadNotificationData()
        {
            // The base returns an empty string, so with no override no recipients are loaded and
            // the lists stay as they were.
            String mailNotificationDataFile = GetNotificationDataFile();
            if (String.IsNullOrWhiteSpace(mailNotificationDataFile))
            {
                Log.MessageCtx(LOG_CTX, "No notification file was specified.");
                return;
            }
            
            if (!File.Exists(mailNotificationDataFile))
            {
                Log.WarningCtx(LOG_CTX, "Notification file does not exist ({0}).  Will not send " +
                    "out any notifications.", mailNotificationDataFile);
                return;
            }

            XDocument xmlDoc = XDocument.Load(mailNotificationDataFile);
            LoadEmailRecipients(xmlDoc);
            LoadBugRecipients(xmlDoc);
        }

        /// <summary>
        /// Returns whether two jobs are associated with each other.  This is used to 
        /// parse the last n jobs to find out how many errors we got in the past
        /// without having to go to the database to get this data.  Override this method
        /// in a derived class to return whether two jobs should be considered as
        /// associated.
        /// </summary>
        /// <param name="job1"></param>
        /// <param name="job2"></param>
        /// <returns></returns>
        public virtual bool Associated(IJob job1, IJob job2)
        {
            return false;
        }
        #endregion // IEnqueueable Interface Methods

        #region Protected Methods

        /// <summary>
        /// Dequeue the highest priority job from the job queue.
        /// </summary>
        /// <returns>IJob for dequeued job, or null if no jobs are available.</returns>
        protected IJob DequeueJob()
        {
            lock (m_Jobs)
            {
                if (m_Jobs.Count == 0)
                    return null;

                return m_Jobs.DequeueValue();
            }
        }

        protected void LoadJobs(XDocument xmlDoc)
        {
            // Check for override task priority parameter
            if (this.Parameters.ContainsKey(PARAM_TASK_PRIORITY))
                this.Priority = (TaskPriority)Enum.Parse(typeof(TaskPriority), this.Parameters[PARAM_TASK_PRIORITY].ToString(), true);

            // Read the jobs.
            IEnumerable<XElement> jobElements = xmlDoc.Root.XPathSelectElements("/Task/Jobs/Job");
            ICollection<IJob> jobs = new List<IJob>();
            foreach (XElement jobElem in jobElements)
            {
                IJob job = JobFactory.Create(jobElem);
                if (null != job)
                {
                    // A job saved while Assigned had no worker finishing it once the process
                    // stopped, so it is put back to Pending to be handed out again.
                    if (JobState.Assigned == job.State)
                        job.State = JobState.Pending; // Automatically readd jobs assigned
                    jobs.Add(job);
                }                  
            }
            Log.MessageCtx(LOG_CTX, "\t{0} jobs loaded from state data.", jobs.Count);

            // Sort them by the creation time
            jobs = jobs.OrderBy(j => j.CreatedAt).ToList();
            Log.MessageCtx(LOG_CTX, "\tjobs sorted");

            // Enqueue the jobs.
            foreach (IJob job in jobs)
                EnqueueJob(job);
            Log.MessageCtx(LOG_CTX, "\tjobs enqueued");
        }

        protected void LoadJobResults(XDocument xmlDoc)
        {
            IEnumerable<XElement> jobResultsElements = xmlDoc.Root.XPathSelectElements("/Task/JobResults/JobResult");
            // The results collection is replaced rather than cleared, so any array handed out
            // earlier by JobResults is unaffected.
            m_JobResults = new List<IJobResult>();
            foreach (XElement jobResultElem in jobResultsElements)
            {
                IJobResult jobResults = JobResultFactory.Create(jobResultElem);
                if (null != jobResults)
                    m_JobResults.Add(jobResults);
            }
            Log.MessageCtx(LOG_CTX, "\t{0} job results loaded from state data.", m_JobResults.Count());
        }

        protected void LoadState(XDocument xmlDoc)
        {
            XElement stateElem = xmlDoc.Root.XPathSelectElements("/Task/State").FirstOrDefault();
            if (null != stateElem)
            {
                String state = stateElem.Value;
                TaskState taskState;
                if (Enum.TryParse(state, true, out taskState))
                {
                    this.TaskState = taskState;
                    Log.MessageCtx(LOG_CTX, "\tTask state loaded from state data : {0}", this.TaskState);
                    return;
                }
                else
                    Log.ErrorCtx(LOG_CTX, "\tTask state not recognised in state data");
            }
            Log.WarningCtx(LOG_CTX, "\tTask state not found in state data");
        }

        /// <summary>
        /// Determines whether a notification is to be sent.
        /// </summary>
        /// <param name="notificationRecipient"></param>
        /// <returns>True iff a notification is to be sent.</returns>
        protected bool NotificationRequired(IJob job, IEmailRecipient notificationRecipient, FileMapping[] fms = null)
        {
            // A recipient with no monitoring locations is matched on job state and its own rule
            // alone; with locations, at least one triggering file must lie under a location and
            // that location's rule decides errors and completion.
            NotificationRule rule = notificationRecipient.Rule;

            // check if the notification location applys
            if (notificationRecipient.MonitoringLocations.Count() == 0)
            {
                // This notification doesn't specify a path to monitor
                // only send the notification when we match the rules

                // When the rule is error send out a notification
                if (job.State == JobState.Errors && notificationRecipient.Rule.HasFlag(NotificationRule.OnErrors))
                    return true;

                // When the rule is for complete and the job state is completed send out the notification
                if (job.State == JobState.Completed && notificationRecipient.Rule.HasFlag(NotificationRule.OnCompleted))
                    return true;

                // When the rule is for assigned and the job state is assigned send out the notification
                if (job.State == JobState.Assigned && notificationRecipient.Rule.HasFlag(NotificationRule.OnAssigned))
                    return true;
            }
            else
            {
                // Make sure at least one monitoring path will be updated by this job
                foreach (MonitoringLocation location in notificationRecipient.MonitoringLocations)
                {
                    // Location paths may hold environment variables, which are expanded against
                    // the default branch, then forward slashes become backslashes to compare
                    // against local Windows file names.
                    string resolvedMonitoringLocation = this.Config.Project.DefaultBranch.Environment.Subst(location.Location);
                    resolvedMonitoringLocation = resolvedMonitoringLocation.Replace("/", @"\");

                    // Matching is a case-insensitive prefix test, so a location also matches
                    // sibling paths that begin with the same text.
                    IEnumerable<FileMapping> containedFms = fms.Where(fm => fm.LocalFilename.StartsWith(resolvedMonitoringLocation,
                                    StringComparison.CurrentCultureIgnoreCase));

                    if (containedFms.Any())
                    {
                        // When the rule is error send out a notification
                        if (job.State == JobState.Errors && location.Rule.HasFlag(NotificationRule.OnErrors))
                            return true;

                        // When the rule is for complete and the job state is completed send out the notification
                        if (job.State == JobState.Completed && location.Rule.HasFlag(NotificationRule.OnCompleted))
                            return true;

                        // When the rule is for assigned and the job state is assigned send out the notification
                        if (job.State == JobState.Assigned && notificationRecipient.Rule.HasFlag(NotificationRule.OnAssigned))
                            return true;
                    }
                }
            }

            // This notification doesn't apply to this job
            return false;
        }

        /// <summary>
        /// Load the email notifications data.
        /// </summary>
        /// <param name="xdoc"></param>
        private void LoadEmailRecipients(XDocument xdoc)
        {
            lock (m_EmailRecipients)
            {
                ((List<IEmailRecipient>)m_EmailRecipients).Clear();

                // emailrecipients
                IEnumerable<XElement> notificationRecipientElements =
                    SettingsXml.GetElements(Options.Branch, Log,
                    xdoc, "recipients", "emailrecipients/emailrecipient");

                // emailredirects
                IEnumerable<XElement> emailRedirectElements =
                    SettingsXml.GetElements(Options.Branch, Log,
                    xdoc, "recipients", "emailredirects/emailredirect");

                m_EmailRedirects.Clear();
                foreach (XElement emailRedirectElement in emailRedirectElements)
                {
                    // Each redirect needs redirectpattern, email and name attributes; a missing
                    // one throws from Value.
                    String emailRedirectPattern = emailRedirectElement.Attribute("redirectpattern").Value;
                    String emailRedirectTo = emailRedirectElement.Attribute("email").Value;
                    String emailRedirectName = emailRedirectElement.Attribute("name").Value;                    

                    // A repeated redirect pattern makes Add throw, ending the load with the
                    // remaining recipients unread.
                    if (!String.IsNullOrEmpty(emailRedirectPattern) && !String.IsNullOrEmpty(emailRedirectTo))
                        m_EmailRedirects.Add(emailRedirectPattern, new EmailRedirect(emailRedirectTo, emailRedirectName));
                }

                // recipients
                foreach (XElement notificationRecipientElement in notificationRecipientElements)
                {
                    String recipientName = notificationRecipientElement.Attribute("name").Value;
                    String recipientEmail = notificationRecipientElement.Attribute("email").Value;
                    String recipientRule = notificationRecipientElement.Attribute("rule").Value;
                    NotificationRule rule;
                    rule = NotificationRecipient.NotifyStringToRule(recipientRule);

                    NotificationRecipient recipient = new NotificationRecipient(recipientName, recipientEmail, rule);
                    foreach (XElement locationElement in notificationRecipientElement.Descendants("location"))
                    {
                        String path = locationElement.Attribute("path").Value;
                        String locationRule = String.Empty;
                        if (locationElement.Attribute("rule") != null)
                        {
                            locationRule = locationElement.Attribute("rule").Value;
                        }
                        else
                        {
                            // A location without its own rule inherits the recipient's rule
                            // string.
                            locationRule = recipientRule;
                        }
                        NotificationRule notificationRule;
                        notificationRule = NotificationRecipient.NotifyStringToRule(locationRule);
                        MonitoringLocation monitoringLocation = new MonitoringLocation(path, notificationRule);
                        ((List<MonitoringLocation>)(recipient.MonitoringLocations)).Add(monitoringLocation);
                    }
                    ((List<IEmailRecipient>)m_EmailRecipients).Add(recipient);
                }
            }
        }

        private void LoadBugRecipients(XDocument xdoc)
        {
            lock (m_BugRecipients)
            {
                ((List<IBugRecipient>)m_BugRecipients).Clear();

                IEnumerable<XElement> bugRecipientElements =
                    SettingsXml.GetElements(Options.Branch, Log,
                    xdoc, "recipients", "bugrecipients/bugrecipient");
                foreach (XElement bugRecipientElement in bugRecipientElements)
                {
                    String bugRecipientRule = bugRecipientElement.Attribute("rule").Value;
                    BugRule rule = BugRecipient.NotifyStringToRule(bugRecipientRule);

                    String bugOwner = bugRecipientElement.Attribute("owner") != null ? bugRecipientElement.Attribute("owner").Value : String.Empty;
                    String bugQa = bugRecipientElement.Attribute("qa") != null ? bugRecipientElement.Attribute("qa").Value : String.Empty;
                    String bugReviewer = bugRecipientElement.Attribute("reviewer") != null ? bugRecipientElement.Attribute("reviewer").Value : String.Empty;
                    String bugComponent = bugRecipientElement.Attribute("component") != null ? bugRecipientElement.Attribute("component").Value : String.Empty;
                    String bugTag = bugRecipientElement.Attribute("tag") != null ? bugRecipientElement.Attribute("tag").Value : String.Empty;
                    String bugClass = bugRecipientElement.Attribute("class") != null ? bugRecipientElement.Attribute("class").Value : String.Empty;
                    String bugPriority = bugRecipientElement.Attribute("priority") != null ? bugRecipientElement.Attribute("priority").Value : String.Empty;
                    // ccList is comma separated with no trimming, so spaces after commas stay in
                    // the names.
                    ICollection<String> bugCcList = (bugRecipientElement.Attribute("ccList") != null ? bugRecipientElement.Attribute("ccList").Value.Split(new Char[] { ',' }).ToList() : new List<String>());
                    // An estimated time of -1 stands for none given; a value that fails to parse
                    // is logged, and TryParse leaves it at zero.
                    float bugEstimatedTime = -1;
                    XAttribute estimatedTimeAttribute = bugRecipientElement.Attribute("estimatedTime");
                    if (estimatedTimeAttribute != null && !float.TryParse(estimatedTimeAttribute.Value, out bugEstimatedTime))
                        Log.WarningCtx(LOG_CTX, "could not parse {0} as a float for estimatedTime", estimatedTimeAttribute.Value);

                    BugRecipient bugRecipient = new BugRecipient(bugOwner, bugQa, bugReviewer, bugCcList,
                        bugComponent, bugTag, bugClass, bugPriority, rule, bugEstimatedTime);

                    ((List<IBugRecipient>)m_BugRecipients).Add(bugRecipient);
                }
            }
        }

        private void LoadLabels(XDocument xdoc)
        {
            ((List<TaskLabel>)TaskLabels).Clear();

            Log.MessageCtx(LOG_CTX, "Loading label elements for branch {0}", Options.Branch.Name);

            IEnumerable<XElement> labelElements =
                SettingsXml.GetElements(Options.Branch, Log,
                xdoc, "labels", "label");

            Log.MessageCtx(LOG_CTX, "Loaded {0} label elements", labelElements.Count());

            using (P4 p4 = Options.CoreProject.SCMConnect())
            {
                foreach (XElement labelElement in labelElements)
                {
                    String labelName = labelElement.Attribute("labelName") != null ? labelElement.Attribute("labelName").Value : String.Empty;
                    Log.MessageCtx(LOG_CTX, "Loading label {0}", labelName);

                    String permittedHost = labelElement.Attribute("permittedHost") != null ? labelElement.Attribute("permittedHost").Value : String.Empty;
                    // labelAllMonitoredPaths and setView default to true when the attribute is
                    // absent; a present value that is not a boolean throws.
                    bool labelAllMonitoredPaths = labelElement.Attribute("labelAllMonitoredPaths") != null ? Boolean.Parse(labelElement.Attribute("labelAllMonitoredPaths").Value) : true;

                    String additionalLabelPaths = labelElement.Attribute("additionalLabelPaths") != null ? labelElement.Attribute("additionalLabelPaths").Value : String.Empty;

                    // The triggering job state defaults to Completed and is parsed
                    // case-sensitively.
                    JobState jobStateToTriggerLabel = labelElement.Attribute("jobStateToTriggerLabel") != null ? (JobState)Enum.Parse(typeof(JobState), labelElement.Attribute("jobStateToTriggerLabel").Value) : JobState.Completed;

                    bool setView = labelElement.Attribute("setView") != null ? Boolean.Parse(labelElement.Attribute("setView").Value) : true;

                    // An empty additionalLabelPaths still yields one empty path after splitting.
                    string[] additionalPaths = additionalLabelPaths.Split(new char[] { ',' });
                    IEnumerable<string> additionalPathsList = additionalPaths.Select(lp => lp.Trim());
                    TaskLabel taskLabel = new TaskLabel(p4, Log, labelName, permittedHost, labelAllMonitoredPaths,
                        additionalPathsList, jobStateToTriggerLabel, setView, 0);
                    ((List<TaskLabel>)TaskLabels).Add(taskLabel);
                }
            }

            Log.MessageCtx(LOG_CTX, "Loaded {0} labels", TaskLabels.Count());
        }

        protected void SetLabels(IJob finishedJob)
        {
            // Ignore jobs with no labels
            if (finishedJob.Labels == null || !finishedJob.Labels.Any())
            {
                Log.MessageCtx(LOG_CTX, "Job does not contribute labels");
                return;
            }

            lock (m_Jobs)
            {
                foreach (string labelName in finishedJob.Labels)
                {
                    // Label names are matched case-insensitively; two task labels differing only
                    // in case make SingleOrDefault throw.
                    TaskLabel taskLabel = TaskLabels.Where(tl => tl.Name.Equals(labelName,
                        StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();

                    if (taskLabel == null)
                    {
                        Log.WarningCtx(LOG_CTX, "Task is not listening to label {0} which job {1} contributes to. It listens to the following {2} labels", labelName, finishedJob.ID, TaskLabels.Count());
                        foreach(TaskLabel tl in TaskLabels)
                        {
                            Log.WarningCtx(LOG_CTX, "\tlabel {0}.", tl.Name);
                        }
                        continue;
                    }
                    // Runs under the queue lock while Jobs takes the same lock again, which the
                    // re-entrant lock allows on the same thread.
                    taskLabel.SetLabel(Options, Log, finishedJob, this.Jobs, this.Role);
                }
            }
        }

        /// <summary>
        /// Get a job of the specified id from this task.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private IJob GetJob(Guid id)
        {
            IJob job = null;
            job = Jobs.Where(j => j.ID.Equals(id)).FirstOrDefault();
            return job;
        }

        private ICollection<String> TaskAlertAdditionalInfo(ref String summary, String detail)
        {
            if (summary == null)
                summary = "";

            // Example: a null summary with role Builder becomes " : Builder".
            summary = String.Format("{0} : {1}", summary, this.Role);

            ICollection<String> additionalInformation = new List<String>();
            if (detail != null)
                additionalInformation.Add(detail);
            // The role is always the last item of the additional information.
            additionalInformation.Add(Role.ToString());
            return additionalInformation;
        }        

        private void PreJobEmailNotification(IEnumerable<IEmailRecipient> sendList, IJob job, Uri workerUri, Guid workerGuid)
        {
            IEmailNotification jobPostNotification = new JobPostNotification(job, new List<IJob>(), new List<JobResult>(), Log, workerUri, workerGuid, this.Options);
            jobPostNotification.Send(sendList, m_EmailRedirects);
        }

        private void AssignedJobEmailNotification(IEnumerable<IEmailRecipient> sendList, IJob job, Uri workerUri, Guid workerGuid)
        {
            IEmailNotification jobPostNotification = new JobPostNotification(job, new List<IJob>(), new List<JobResult>(), Log, workerUri, workerGuid, this.Options);
            jobPostNotification.Send(sendList, m_EmailRedirects);
        }

        protected IEnumerable<UInt32> PostJobBugNotification(IJob job, IEnumerable<IJobResult> jobResults, Uri workerUri, Guid workerGuid, String logFilename)
        {
            //only continue if we have the bugstar login parametes
            String username = Parameters.ContainsKey(PARAM_BUGSTAR_LOGIN_USERNAME) ? (String)Parameters[PARAM_BUGSTAR_LOGIN_USERNAME] : String.Empty;
            String password = Parameters.ContainsKey(PARAM_BUGSTAR_LOGIN_PASSWORD) ? (String)Parameters[PARAM_BUGSTAR_LOGIN_PASSWORD] : String.Empty;
            String domain = Parameters.ContainsKey(PARAM_BUGSTAR_LOGIN_DOMAIN) ? (String)Parameters[PARAM_BUGSTAR_LOGIN_DOMAIN] : String.Empty;
            // Bug filing is skipped unless both username and password parameters are set; the
            // domain may be empty.
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
                return null;

            try
            {
                LORVIVIO.Configuration.Bugstar.IBugstarConfig bugstarConfig = ConfigFactory.CreateBugstarConfig(Log, Options.Branch.Project);
                LORVIVIO.Interop.Bugstar.BugstarConnection bugClient = new LORVIVIO.Interop.Bugstar.BugstarConnection(bugstarConfig.RESTService, bugstarConfig.AttachmentService);
                bugClient.Login(username, password, domain);

                IBugNotification bugNotification =
                    new BugNotification(Log, job, jobResults, workerUri, workerGuid, logFilename, this.Options, bugClient, bugstarConfig);

                return bugNotification.Create(BugRecipients);
            }
            catch (Exception ex)
            {
                // A bug creation failure is logged and returns null so the email still goes out.
                Log.ToolException(ex, "Bug creation exception");
            }
            return null;
        }

        /// <summary>
        /// Send post job email notifications.
        /// </summary>
        /// <param name="sendList"></param>
        /// <param name="bugIds"></param>
        /// <param name="job"></param>
        protected virtual void PostJobEmailNotification(IEnumerable<IEmailRecipient> sendList, IEnumerable<UInt32> bugIds, IJob job,
            IEnumerable<IJobResult> jobResults, Uri workerUri, Guid workerGuid, String logFilename)
        {
            IEnumerable<IJob> previousJobs = new List<IJob>();
            // at this point we need to know the state of this job and the past ones
            if (job.State == JobState.Errors)
            {
                // Walks jobs newest-processed first, keeps only those Associated with this one,
                // and stops at the first whose state differs, so the list is the current unbroken
                // run of errors. With the default Associated returning false the list is always
                // empty.
                previousJobs = this.Jobs.OrderByDescending(j => j.ProcessedAt).Where(j => Associated(job, j)).TakeWhile(j => j.State == job.State);
            }

            IEmailNotification jobPostNotification = new JobPostNotification(job, previousJobs, jobResults, Log, workerUri, workerGuid, Options, bugIds);
            jobPostNotification.Send(sendList, m_EmailRedirects);
        }

        #endregion // Protected Methods
    }

} // LORVIVIO.Pipeline.Automation.Common.Tasks namespace
