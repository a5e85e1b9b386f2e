/*
 * A WCF client proxy for the automation coordinator service. Each method passes its arguments
 * unchanged to the channel that ClientBase builds from the binding and address given to the
 * constructor, and returns the service's reply. The class keeps no state of its own.
 */
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LORVIVIO.Pipeline.Automation.Consumers.Clients
{
    internal sealed class AutomationServiceClient : ClientBase<IAutomationService>, IAutomationService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="AutomationServiceClient"/> class.
        /// </summary>
        public AutomationServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            // Runs in the constructor, before any call creates the channel, so whatever it changes
            // on the endpoint applies to every call this client makes.
            ServiceKnownTypes.Apply(this.Endpoint);
        }

        #endregion // Constructor(s)

        #region IAutomationService Interface Members

        /// <summary>
        /// Registers a worker.
        /// </summary>
        public Guid RegisterWorker(String workerConnection, Capability capability)
        {
            return (this.Channel.RegisterWorker(workerConnection, capability));
        }
        #endregion
        #region IAutomationService Methods

        /// <summary>
        /// Unregisters a worker.
        /// </summary>
        public void UnregisterWorker(Guid id)
        {
            this.Channel.UnregisterWorker(id);
        }

        public bool IsWorkerRegistered(Guid id)
        {
            return (this.Channel.IsWorkerRegistered(id));
        }

        /// <summary>
        /// Adds a job to the worker process queue.
        /// </summary>
        public bool EnqueueJob(IJob job)
        {
            // The bool comes straight from the service; this client adds no check, retry or error
            // handling around it.
            return (this.Channel.EnqueueJob(job));
        }

        /// <summary>
        /// Job and results are sent together in one call.
        /// </summary>
        public void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            this.Channel.JobCompleted(job, jobResults);
        }
        #endregion
    }

} // LORVIVIO.Pipeline.Automation.Consumers.Clients namespace
