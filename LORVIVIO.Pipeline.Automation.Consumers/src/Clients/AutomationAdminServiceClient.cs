using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace LORVIVIO.Pipeline.Automation.Consumers.Clients
{
    /// <summary>
    /// Sealed WCF proxy. Every member forwards to the channel that ClientBase builds from the
    /// binding and address given to the constructor. Once a call faults that channel, later calls
    /// on the same instance fail as well, so a fresh instance is needed.
    /// </summary>
    internal sealed class AutomationAdminServiceClient : ClientBase<IAutomationAdminService>, IAutomationAdminService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="AutomationAdminServiceClient"/> class.
        /// </summary>
        public AutomationAdminServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            ServiceKnownTypes.Apply(this.Endpoint);
        }

        #endregion // Constructor(s)

        #region IAutomationAdminService Interface Members

        /// <summary>
        /// Monitors the current and previous automation task graphs.
        /// </summary>
        /// <returns></returns>
        public TaskStatus[] Monitor()
        {
            return (this.Channel.Monitor());
        }

        /// <summary>
        /// Monitors the current and previous automation task graphs, performing the specified filtering.
        /// </summary>
        /// <param name="role">The role of the tasks to return.</param>
        /// <param name="start">The index of the first element to return.</param>
        /// <param name="count">The number of tasks to return, starting from the <paramref name="start"/>ing point.</param>
        /// <returns>An array of <see cref="TaskStatus"/> objects.</returns>
        public TaskStatus[] MonitorFiltered(CapabilityType role, int start, int count)
        {
            // start and count are sent unchanged and are not checked here. Use
            // MonitorFilteredCount with the same role to size the pages. For example, 45 matching
            // tasks at a count of 20 gives pages starting at 0, 20 and 40.
            return (this.Channel.MonitorFiltered(role, start, count));
        }

        /// <summary>
        /// Returns the number of tasks that match a certain filter.
        /// </summary>
        /// <param name="role">The role of the tasks to return.</param>
        /// <returns>The total number of tasks that match the filter specified.</returns>
        public int MonitorFilteredCount(CapabilityType role)
        {
            // This is a separate request from MonitorFiltered, so the total can differ from what a
            // following page call returns if tasks change in between.
            return (this.Channel.MonitorFilteredCount(role));
        }

        /// <summary>
        /// Monitors the currently connected clients.
        /// </summary>
        /// <returns></returns>
        public WorkerStatus[] Clients()
        {
            return (this.Channel.Clients());
        }

        /// <summary>
        /// Used to tell the coordinator to skip a specific job.
        /// </summary>
        /// <param name="id">The id representing the job that should be skipped.</param>
        /// <returns>The coordinator's response to the request.</returns>
        public JobResponse SkipJob(Guid id)
        {
            // The returned JobResponse is the only sign of whether the coordinator acted on the
            // id. An unknown id is not rejected on this side.
            return (this.Channel.SkipJob(id));
        }

        /// <summary>
        /// Used to tell the coordinator to move a specific job to the top of its
        /// queue.
        /// </summary>
        /// <param name="id">The id representing the job that should be moved.</param>
        /// <returns>The coordinator's response to the request.</returns>
        public JobResponse PrioritiseJob(Guid id)
        {
            // As with SkipJob, check the JobResponse rather than assuming the job moved.
            return (this.Channel.PrioritiseJob(id));
        }

        /// <summary>
        /// Used to tell the coordinator to reprocess a specific job.
        /// </summary>
        /// <param name="id">The id representing the job that should be re-processed.</param>
        /// <returns>The coordinator's response to the request.</returns>
        public JobResponse ReprocessJob(Guid id)
        {
            return (this.Channel.ReprocessJob(id));
        }

        /// <summary>
        /// Gets a dictionary of values for a specific parameter type that
        /// the coordinator understands.
        /// </summary>
        /// <param name="type">The type to get values for.</param>
        /// <returns>A dictionary containing key value pairs where the key is the unique
        /// integer number and the value is the string value.</returns>
        public IDictionary<int, string> EnumValues(String type)
        {
            // The type name travels as a plain string, and the key/value mapping comes entirely
            // from the coordinator.
            return (this.Channel.EnumValues(type));
        }

        /// <summary>
        /// Method used by consumer applications to get the amount of available log
        /// messages on the coordinator.
        /// </summary>
        /// <returns></returns>
        public int CoordinatorLogMessageCount()
        {
            return (this.Channel.CoordinatorLogMessageCount());
        }

        /// <summary>
        /// Method used by consumer applications to get some log messages from the
        /// coordinator.
        /// </summary>
        /// <returns></returns>
        public XmlDocument CoordinatorLog(int startIdx = 0, int messageCount = 0)
        {
            // The zero defaults bind at compile time, so they apply only to callers holding this
            // class. Calls made through IAutomationAdminService use the defaults declared on the
            // interface. Use CoordinatorLogMessageCount to choose a valid range.
            return (this.Channel.CoordinatorLog(startIdx, messageCount));
        }

        /// <summary>
        /// Clears the local cache of all connected workers.
        /// </summary>
        public void ClearAllWorkersCache()
        {
            // This is one request to the coordinator for all workers. To reach a single worker,
            // use AutomationWorkerAdminServiceClient.FlagClearCache.
            this.Channel.ClearAllWorkersCache();
        }

        /// <summary>
        /// Initiates a global shutdown of the automation service.
        /// </summary>
        /// <param name="shutdownType">Defines how workers should shut down - immediate or patiently.</param>
        /// <param name="reason">The reason for shutting down; this will be logged.</param>
        public void Shutdown(ShutdownType shutdownType, String reason)
        {
            // No result comes back, so failures only show up as exceptions thrown by the channel.
            this.Channel.Shutdown(shutdownType, reason);
        }

        /// <summary>
        /// Sets a task parameter on the coordinator.
        /// </summary>
        /// <param name="taskName">Name of the task containing the parameter to adjust.</param>
        /// <param name="paramName">Name of the parameter to set.</param>
        /// <param name="paramValue">A serialised string representing the value.</param>
        public void SetTaskParam(String taskName, String paramName, String paramValue)
        {
            // paramValue must already be serialised in the form the coordinator expects, while
            // GetTaskParams hands values back as objects.
            this.Channel.SetTaskParam(taskName, paramName, paramValue);
        }

        /// <summary>
        /// Manually starts/restarts a task.
        /// </summary>
        /// <param name="taskName">Name of the task to start.</param>
        public void StartTask(String taskName)
        {
            this.Channel.StartTask(taskName);
        }

        /// <summary>
        /// Manually stops a task.
        /// </summary>
        /// <param name="taskName">Name of the task to stop.</param>
        public void StopTask(String taskName)
        {
            this.Channel.StopTask(taskName);
        }

        /// <summary>
        /// Gets the list of task parameters and values.
        /// </summary>
        /// <param name="taskName">Name of the task containing the parameter.</param>
        /// <returns></returns>
        public IDictionary<string, object> GetTaskParams(String taskName)
        {
            return (this.Channel.GetTaskParams(taskName));
        }

        /// <summary>
        /// Sets the rate at which clients report back to the coordinator - this overrides the
        /// settings on the automation service - reset when the automation service is restarted.
        /// </summary>
        /// <param name="tickMs"></param>
        public void SetClientUpdateTick(int tickMs)
        {
            // The value is in milliseconds and overrides the service setting only until the
            // automation service restarts.
            this.Channel.SetClientUpdateTick(tickMs);
        }

        /// <summary>
        /// Can be used to force a job to be dispatched to a particular host.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="host"></param>
        public void SetJobDispatch(Guid jobId, String host)
        {
            // The host string is passed as given, with no check that such a worker is connected.
            this.Channel.SetJobDispatch(jobId, host);
        }
        #endregion
    }

} // LORVIVIO.Pipeline.Automation.Consumers.Clients namespace
