using LORVIVIO.Pipeline.Automation.Common.Services;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LORVIVIO.Pipeline.Automation.Consumers.Clients
{
    /// <summary>
    /// Talks to one worker service directly, unlike the coordinator-wide Shutdown and
    /// ClearAllWorkersCache on AutomationAdminServiceClient.
    /// </summary>
    internal sealed class AutomationWorkerAdminServiceClient : ClientBase<IAutomationWorkerAdminService>, IAutomationWorkerAdminService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="AutomationWorkerAdminServiceClient"/> class.
        /// </summary>
        public AutomationWorkerAdminServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            ServiceKnownTypes.Apply(this.Endpoint);
        }

        #endregion // Constructor(s)

        #region IAutomationWorkerAdminService Interface Members

        /// <summary>
        /// Requests shutdown of a worker service.
        /// </summary>
        /// <param name="shutdownType"></param>
        public void Shutdown(ShutdownType shutdownType)
        {
            this.Channel.Shutdown(shutdownType);
        }

        /// <summary>
        /// Flags to the worker process that it's local file cache should be cleared.
        /// </summary>
        public void FlagClearCache()
        {
            // Nothing is returned, so this call cannot tell the caller when or whether the cache
            // was actually cleared.
            this.Channel.FlagClearCache();
        }
        #endregion
    }

} // LORVIVIO.Pipeline.Automation.Consumers.Clients namespace
