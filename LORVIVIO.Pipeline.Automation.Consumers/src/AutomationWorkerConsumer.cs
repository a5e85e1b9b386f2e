using System;
using System.Net;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Automation.Consumers.Clients;

namespace LORVIVIO.Pipeline.Automation.Consumers
{
    /// <summary>
    /// The server's connection to a worker: asks its state, hands it jobs and administers it. A call that fails
    /// leaves the consumer Unresponsive until a call succeeds again.
    /// </summary>
    public class AutomationWorkerConsumer
    {
        #region Constants
        private static readonly String LOG_CTX = "Automation Worker Consumer";
        #endregion // Constants

        #region Member Data
        private readonly IUniversalLog Log;
        private readonly Uri _resolvedUri;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The worker's service address.
        /// </summary>
        public Uri ServiceConnection { get; private set; }

        /// <summary>
        /// Whether the worker answered the last call.
        /// </summary>
        public WorkerConsumerState State { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public AutomationWorkerConsumer(Uri serviceConnection)
        {
            this.ServiceConnection = serviceConnection;
            // A worker on this machine (registered under the machine's name) is reached over the loopback address.
            IPAddress[] ips = String.Equals(serviceConnection.DnsSafeHost, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ?
                new IPAddress[] { IPAddress.Loopback } : Dns.GetHostAddresses(serviceConnection.DnsSafeHost);
            UriBuilder uriBuilder = new UriBuilder(serviceConnection);
            if (ips.Length > 0)
                uriBuilder.Host = ips[0].ToString();
            _resolvedUri = uriBuilder.Uri;
            this.State = WorkerConsumerState.Responsive;
            LogFactory.Initialize();
            Log = LogFactory.CreateUniversalLog(LOG_CTX);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// The worker's state; Unknown when it does not answer.
        /// </summary>
        public WorkerState GetState()
        {
            return (Call(() => { using (AutomationWorkerServiceClient client = new AutomationWorkerServiceClient(Binding(), new EndpointAddress(_resolvedUri))) return (client.GetState()); },
                WorkerState.Unknown, "Error reading worker state."));
        }

        /// <summary>
        /// Hand the worker a job; false when it does not take it or does not answer.
        /// </summary>
        public bool Process(IJob job)
        {
            return (Call(() => { using (AutomationWorkerServiceClient client = new AutomationWorkerServiceClient(Binding(), new EndpointAddress(_resolvedUri))) return (client.Process(job)); },
                false, "Error handing job to worker."));
        }

        /// <summary>
        /// Ask the worker to abort a job.
        /// </summary>
        public bool Abort(IJob job)
        {
            return (Call(() => { using (AutomationWorkerServiceClient client = new AutomationWorkerServiceClient(Binding(), new EndpointAddress(_resolvedUri))) return (client.Abort(job)); },
                false, "Error aborting job on worker."));
        }

        /// <summary>
        /// Ask the worker to shut down.
        /// </summary>
        public void Shutdown(ShutdownType shutdownType)
        {
            Call(() => { using (AutomationWorkerAdminServiceClient client = new AutomationWorkerAdminServiceClient(Binding(), new EndpointAddress(AdminUri()))) client.Shutdown(shutdownType); return (true); },
                false, "Error shutting worker down.");
        }

        /// <summary>
        /// Ask the worker to clear its cache before its next job.
        /// </summary>
        public void FlagClearCache()
        {
            Call(() => { using (AutomationWorkerAdminServiceClient client = new AutomationWorkerAdminServiceClient(Binding(), new EndpointAddress(AdminUri()))) client.FlagClearCache(); return (true); },
                false, "Error flagging worker cache clear.");
        }
        #endregion // Public Methods

        #region Private Methods
        private T Call<T>(Func<T> call, T failed, String message)
        {
            try
            {
                T result = call();
                this.State = WorkerConsumerState.Responsive;
                return (result);
            }
            catch (Exception ex)
            {
                this.State = WorkerConsumerState.Unresponsive;
                Log.WarningCtx(LOG_CTX, "{0} {1}: {2}", message, this.ServiceConnection, ex.Message);
                return (failed);
            }
        }

        /// <summary>
        /// The worker's administration service sits beside its service: automation_worker_admin.svc.
        /// </summary>
        private Uri AdminUri()
        {
            UriBuilder builder = new UriBuilder(_resolvedUri);
            builder.Path = builder.Path.Replace("automation_worker.svc", "automation_worker_admin.svc");
            return (builder.Uri);
        }

        private static NetTcpBinding Binding()
        {
            NetTcpBinding binding = new NetTcpBinding();
            binding.OpenTimeout = TimeSpan.FromSeconds(10);
            binding.SendTimeout = TimeSpan.FromMinutes(1);
            binding.MaxReceivedMessageSize = 100 * 1024 * 1024;
            binding.ReaderQuotas.MaxStringContentLength = 100 * 1024 * 1024;
            return (binding);
        }
        #endregion // Private Methods
    } // AutomationWorkerConsumer
} // LORVIVIO.Pipeline.Automation.Consumers namespace
