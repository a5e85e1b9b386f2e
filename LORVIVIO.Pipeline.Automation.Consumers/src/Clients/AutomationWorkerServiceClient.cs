using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LORVIVIO.Pipeline.Automation.Consumers.Clients
{
    /// <summary>
    /// Proxy used to drive a single worker. Each method is one request on this instance's channel.
    /// </summary>
    internal sealed class AutomationWorkerServiceClient : ClientBase<IAutomationWorkerService>, IAutomationWorkerService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="AutomationWorkerServiceClient"/> class.
        /// </summary>
        public AutomationWorkerServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            ServiceKnownTypes.Apply(this.Endpoint);
        }

        #endregion // Constructor(s)

        #region IAutomationWorkerService Interface Members

        /// <summary>
        /// Returns the state of the worker service; used to monitor the service.
        /// </summary>
        /// <returns></returns>
        public WorkerState GetState()
        {
            return (this.Channel.GetState());
        }

        /// <summary>
        /// Tells the worker to process the specified automation job.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool Process(IJob job)
        {
            // The bool is the worker's answer. False means it did not take the job, and no
            // exception is raised for that.
            return (this.Channel.Process(job));
        }

        /// <summary>
        /// Tells the worker to abort the specified automation job.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool Abort(IJob job)
        {
            // Takes the whole job rather than an id, so the job object is sent again. False is the
            // worker's refusal.
            return (this.Channel.Abort(job));
        }
        #endregion
    }

} // LORVIVIO.Pipeline.Automation.Consumers.Clients namespace
