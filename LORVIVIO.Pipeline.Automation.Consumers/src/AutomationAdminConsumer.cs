/*
 * Wraps each operation of a remote automation admin service in its own short-lived net.tcp WCF
 * client. The constructor resolves the supplied URI's host to an IP address once. Each public
 * method then calls ConnectAutomationAdminService, which builds a fresh binding against that
 * resolved address, invokes one client operation and disposes the client at the end of a using
 * block. No connection is kept between calls; the only shared state is the two URIs and the log.
 * Failures are logged rather than thrown, and each method returns a fixed fallback instead: an
 * empty array, null, or a locally built JobResponse.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Consumers.Clients;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Client;

namespace LORVIVIO.Pipeline.Automation.Consumers
{
    /// <summary>
    /// Automation Admin Service consumer; providing a clean admin interface
    /// to the Automation Admin Service.
    /// </summary>
    public class AutomationAdminConsumer
    {
        #region Constants
        /// <summary>
        /// Context tag passed to the log factory and to MessageCtx, so this consumer's connection
        /// messages are grouped under one name.
        /// </summary>
        private static readonly String LOG_CTX = "Automation Admin Service Consumer";
        #endregion // Constants

        #region Member Data
        private readonly IUniversalLog Log;
        /// <summary>
        /// _unresolvedUri keeps the caller's URI for display and logging; _resolvedUri holds the
        /// same URI with the host replaced by an IP address, and it is the one actually dialled.
        /// </summary>
        private readonly Uri _unresolvedUri;
        private readonly Uri _resolvedUri;
        #endregion // Member Data
        
        #region Properties
        /// <summary>
        /// Returns the URI as the caller supplied it, not the IP-resolved form used for connecting.
        /// </summary>
        public Uri ServiceConnection
        {
            get { return _unresolvedUri; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Resolution happens once here, so a DNS change after construction is not picked up. A
        /// host that cannot be resolved makes the constructor throw: Dns.GetHostAddresses raises
        /// for an unknown host, and ResolveUri raises for an empty address list.
        /// </summary>
        public AutomationAdminConsumer(Uri serviceConnection)
        {
            _unresolvedUri = serviceConnection;
            // Runs before Log is assigned, which is why ResolveUri must not log.
            _resolvedUri = ResolveUri( serviceConnection );

            LogFactory.Initialize();
            Log = LogFactory.CreateUniversalLog(LOG_CTX);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Two try layers are used. The inner catch handles failures of the remote call; the outer
        /// one catches whatever escapes the using block, including exceptions raised while
        /// disposing the client. Either way the method falls through to an empty result.
        /// </summary>
        public IEnumerable<TaskStatus> Monitor()
        {
            try
            {
                // If connecting fails, ConnectAutomationAdminService logs and returns null. The
                // using statement skips Dispose on null, and the client call below then throws,
                // landing in the inner catch.
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        // The return value is computed before Dispose runs at the end of the using
                        // block; if Dispose throws, the outer catch replaces it with the empty
                        // array.
                        return (client.Monitor());
                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error fetching Automation Service task status.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
            // Reached only when something above threw; callers get an empty sequence rather than
            // null, so they can enumerate without a check.
            return (new TaskStatus[] {});
        }
        
        /// <summary>
        /// Same pattern as Monitor. role, startJob and countJob are passed to the service unchanged
        /// with no range checks here, so any paging rules are whatever the service applies.
        /// </summary>
        public IEnumerable<TaskStatus> MonitorFiltered(CapabilityType role, int startJob, int countJob)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        return(client.MonitorFiltered(role, startJob, countJob));
                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error fetching Automation Service task status.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
            return (new TaskStatus[] { });
        }

        /// <summary>
        /// Returns the worker list in the same way as Monitor, falling back to an empty
        /// WorkerStatus array.
        /// </summary>
        public IEnumerable<WorkerStatus> Clients()
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        return (client.Clients());
                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error fetching Automation Service task status.");
                    }
                }
            }
            catch (EndpointNotFoundException)
            {
                // An EndpointNotFoundException that reaches this outer layer is logged as a plain
                // error, without the exception details.
                Log.ToolError("Could not connect to the end point.");

            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
            return (new WorkerStatus[] { });
        }

        /// <summary>
        /// Shutdown all Automation Services.
        /// </summary>
        public void Shutdown(ShutdownType shutdownType, String reason)
        {
            // Commands such as this one return nothing, so a caller cannot tell from the result
            // whether the service accepted the request; only the log records a failure.
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        // shutdownType and reason are forwarded to the service as given.
                        client.Shutdown(shutdownType, reason);
                    }
                    catch (EndpointNotFoundException dEx)
                    {
                        Log.ToolError("Could not connect to the end point.");

                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error shutting down Automation Service");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
        }

        /// <summary>
        /// Same connect, call and dispose pattern as Shutdown, with no result returned.
        /// </summary>
        public void ClearAllWorkersCache()
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        client.ClearAllWorkersCache();
                    }
                    catch (EndpointNotFoundException dEx)
                    {
                        Log.ToolError("Could not connect to the end point.");

                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error shutting down Automation Service");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
        }

        /// <summary>
        /// taskName is not validated locally; an unknown name is handled by the service, and any
        /// resulting exception is only logged.
        /// </summary>
        public void StartTask(String taskName)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        client.StartTask(taskName);
                    }
                    catch (EndpointNotFoundException dEx)
                    {
                        Log.ToolError("Could not connect to the end point.");

                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error starting task {0}", taskName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
        }

        /// <summary>
        /// Counterpart of StartTask with the same error handling; the failure log names the task.
        /// </summary>
        public void StopTask(String taskName)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        client.StopTask(taskName);
                    }
                    catch (EndpointNotFoundException dEx)
                    {
                        Log.ToolError("Could not connect to the end point.");

                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error stopping task {0}", taskName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
        }

        /// <summary>
        /// All three values are strings, so any typing of the parameter value is left to the
        /// service; the failure log includes all three.
        /// </summary>
        public void SetTaskParam(String taskName, String paramName, String paramValue)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        client.SetTaskParam(taskName, paramName, paramValue);
                    }
                    catch (EndpointNotFoundException dEx)
                    {
                        Log.ToolError("Could not connect to the end point.");

                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error setting task param {0} {1} {2}", taskName, paramName, paramValue);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
        }

        /// <summary>
        /// Unlike the collection methods above, the fallback here is null rather than an empty
        /// dictionary, so callers must check for null before reading.
        /// </summary>
        public IDictionary<String, Object> GetTaskParams(String taskName)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        return client.GetTaskParams(taskName);
                    }
                    catch (EndpointNotFoundException dEx)
                    {
                        Log.ToolError("Could not connect to the end point.");

                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error getting task params for task {0}", taskName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
            // Null signals that the parameters could not be fetched, as distinct from an empty
            // dictionary the service might return.
            return null;
        }

        /// <summary>
        /// Set the client update tick, in milliseconds.
        /// </summary>
        /// <param name="timeMs"></param>
        public void SetClientUpdateTick(Int32 timeMs)
        {
            // timeMs is forwarded without checks, so zero or negative values are not rejected
            // here.
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        client.SetClientUpdateTick(timeMs);
                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error setting client tick rate", timeMs);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
        }

        /// <summary>
        /// Asks the service to dispatch jobId to the named host. Nothing is returned, so a failed
        /// request shows only in the log.
        /// </summary>
        public void SetJobDispatch(Guid jobId, String host)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        client.SetJobDispatch(jobId, host);
                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error setting jobs dispatch");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
        }

        /// <summary>
        /// On failure, returns a locally built JobResponse carrying the job ID, JobOp.Skip and
        /// false. Callers therefore receive an object on failure rather than null, and must inspect
        /// it.
        /// </summary>
        public JobResponse SkipJob(Guid jobId)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        return (client.SkipJob(jobId));
                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error skipping job");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
            return new JobResponse(jobId, JobOp.Skip, false);
        }

        /// <summary>
        /// Same as SkipJob, with JobOp.Reprocessed in the fallback response.
        /// </summary>
        public JobResponse ReprocessJob(Guid jobId)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        return (client.ReprocessJob(jobId));
                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error reprocessing job");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
            return new JobResponse(jobId, JobOp.Reprocessed, false);
        }

        /// <summary>
        /// Same as SkipJob, with JobOp.Prioritised in the fallback response.
        /// </summary>
        public JobResponse PrioritiseJob(Guid jobId)
        {
            try
            {
                using (AutomationAdminServiceClient client = ConnectAutomationAdminService())
                {
                    try
                    {
                        return (client.PrioritiseJob(jobId));
                    }
                    catch (System.Exception ex)
                    {
                        Log.ToolException(ex, "Error prioritising job");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Admin Service consumer.");
            }
            return new JobResponse(jobId, JobOp.Prioritised, false);
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Return resolved URI; replacing the host with an IP address.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private Uri ResolveUri(Uri uri)
        {
            // GetHostAddresses also accepts an IP literal and returns that address, so a URI that
            // already names an address passes through with the same host.
            System.Net.IPAddress[] ips = System.Net.Dns.GetHostAddresses(uri.DnsSafeHost);
            if (ips.Length < 1)
                throw new ArgumentException("Unable to resolve the service connection's IP.");

            UriBuilder uriBuilder = new UriBuilder(uri);
            uriBuilder.Host = ips[0].ToString();
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Connect to the Automation Admin Service.
        /// </summary>
        /// <returns></returns>
        private AutomationAdminServiceClient ConnectAutomationAdminService()
        {
            // Logs the unresolved URI so messages show the configured host name, while the
            // endpoint below uses the resolved address.
            Log.MessageCtx(LOG_CTX, "Connecting: {0}.", _unresolvedUri);
            EndpointAddress endpoint = new EndpointAddress(_resolvedUri);
            NetTcpBinding binding = new NetTcpBinding();
            // Send and receive allow a single call to run for up to 30 minutes; open and close are
            // capped at 30 seconds, so an unreachable service fails quickly.
            binding.ReceiveTimeout = new System.TimeSpan(0, 30, 0);
            binding.SendTimeout = new System.TimeSpan(0, 30, 0);
            binding.OpenTimeout = new System.TimeSpan(0, 0, 30);
            binding.CloseTimeout = new System.TimeSpan(0, 0, 30);
            // Each size limit is 100 * 1024 * 1024 = 104,857,600 bytes, raising the binding's
            // default quotas so large responses are accepted.
            binding.MaxReceivedMessageSize = 100 * 1024 * 1024;
            binding.MaxBufferPoolSize = 100 * 1024 * 1024;
            binding.ReaderQuotas.MaxStringContentLength = 100 * 1024 * 1024;
            // The null-conditional assignments take effect only when the binding exposes a
            // ReliableSession object; otherwise both lines do nothing.
            binding.ReliableSession?.Enabled = false;
            binding.ReliableSession?.InactivityTimeout = System.TimeSpan.MaxValue;

            AutomationAdminServiceClient client = null;
            try
            {
                // Open is called here so connection failures surface inside this method's own
                // catches, rather than on the first operation.
                client = new AutomationAdminServiceClient(binding, endpoint);
                client.Open();
                return (client);
            }
            catch (EndpointNotFoundException)
            {
                Log.ToolError("Could not connect to the end point.");
                // Both catches return null instead of throwing, so failures reach callers as a
                // null client rather than as an exception.
                return (null);
            }
            catch (System.Exception ex)
            {
                Log.ToolException(ex, "Error connecting to Automation Worker service.");
                return (null);
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Automation.Consumers namespace
