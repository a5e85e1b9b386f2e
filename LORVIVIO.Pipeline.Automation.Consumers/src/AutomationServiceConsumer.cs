/*
 * Lets a worker process talk to the automation service: register itself with a capability, check
 * or cancel its registration, enqueue jobs and report job results. As in the admin consumer, the
 * host is resolved to an IP once in the constructor, and each call opens its own net.tcp client,
 * uses it for one operation and disposes it. ConnectAutomationService retries a failed open up to
 * 100 times, 10 seconds apart, so a call can block for many minutes while the service is down.
 * RegisterWorker stores the returned ID, which the parameterless UnregisterWorker and
 * IsWorkerRegistered overloads reuse, so registration is expected to come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers.Clients;
using LORVIVIO.Base.Logging.Universal;
using Environment = System.Environment;

namespace LORVIVIO.Pipeline.Automation.Consumers
{
    /// <summary>
    /// Automation Service consumer; providing a clean admin interface
    /// to the Automation Service.
    /// </summary>
    public class AutomationServiceConsumer
    {
        #region Constants
        private static readonly String LOG_CTX = "Automation Service Consumer";
        #endregion // Constants

        #region Member Data
        private IUniversalLog Log;
        private readonly Uri _unresolvedUri;
        private readonly Uri _resolvedUri;
        #endregion // Member Data
        
        #region Properties
        /// <summary>
        /// Service connection URI as supplied (unresolved).
        /// </summary>
        public Uri ServiceConnection
        {
            get { return _unresolvedUri; }
        }

        /// <summary>
        /// Worker ID received after registration.
        /// </summary>
        public Guid ID 
        { 
            // Holds Guid.Empty until RegisterWorker succeeds; a failed registration leaves any
            // earlier value in place.
            get;
            private set; 
        }

        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Resolves the host before the log exists, so ResolveUri cannot log; an unresolvable host
        /// makes construction throw.
        /// </summary>
        public AutomationServiceConsumer(Uri serviceConnection)
        {
            _unresolvedUri = serviceConnection;
            _resolvedUri = ResolveUri( serviceConnection );
            LogFactory.Initialize();
            Log = LogFactory.CreateUniversalLog(LOG_CTX);
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Register with the Automation Service.
        /// </summary>
        /// <returns></returns>
        public Guid RegisterWorker(Capability capability)
        {
            Log.DebugCtx(LOG_CTX, "AutomationServiceConsumer::RegisterWorker({0})", capability.ToString());
            try
            {
                using (AutomationServiceClient client = ConnectAutomationService())
                {
                    // A null client means every connection attempt failed; the block is then
                    // skipped and Guid.Empty is returned.
                    if (null != client)
                    {
                        try
                        {
                            String tcpBindingUrl = String.Format("net.tcp://{0}:7001/automation_worker.svc", Environment.MachineName);
                            ID = client.RegisterWorker(tcpBindingUrl, capability);
                            Log.MessageCtx(LOG_CTX, "Registered worker - service = '{0}' - capability.Type = '{1}' - ID = '{2}'",
                                tcpBindingUrl, 
                                capability.Type.ToString(), 
                                ID.ToString());
                            return (ID);
                        }
                        catch(Exception ex)
                        {
                            Log.ToolException(ex, "Error registering worker.");
                        }
                        finally
                        {
                            // Close runs after the return value has been taken, and Dispose runs
                            // again when the using block ends.
                            client.Close();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Service client.");
            }
            // Guid.Empty marks a failed registration; the ID property itself is not reset to it.
            return (Guid.Empty);
        }

        /// <summary>
        /// Unregister this worker from the Automation Service.
        /// </summary>
        public void UnregisterWorker()
        {
            // Uses the stored ID, which is Guid.Empty if RegisterWorker never succeeded.
            UnregisterWorker(ID);
        }

        /// <summary>
        /// Unregister a worker from the Automation Service.
        /// </summary>
        /// <param name="workerID"></param>
        public void UnregisterWorker(Guid workerID)
        {
            Log.DebugCtx(LOG_CTX, "AutomationServiceConsumer::UnregisterWorker({0})", workerID.ToString());
            try
            {
                using (AutomationServiceClient client = ConnectAutomationService())
                {
                    try
                    {
                        client.UnregisterWorker(workerID);
                        Log.MessageCtx(LOG_CTX, "Unregistered worker - ID = '{0}'", 
                            workerID.ToString());
                    }
                    catch(Exception ex)
                    {
                        Log.ToolException(ex, "Error unregistering worker.");
                    }
                    finally
                    {
                        client.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Service client.");
            }
        }

        /// <summary>
        /// Is this worker registered with the Automation Service?
        /// </summary>
        /// <returns></returns>
        public bool IsWorkerRegistered()
        {
            // Checks the stored ID; before a successful registration, this asks about Guid.Empty.
            return (IsWorkerRegistered(ID));
        }

        /// <summary>
        /// Is this worker registered with the Automation Service?
        /// </summary>
        /// <param name="workerID"></param>
        /// <returns></returns>
        public bool IsWorkerRegistered(Guid workerID)
        {
            Log.DebugCtx(LOG_CTX, "AutomationServiceConsumer::IsWorkerRegistered({0})", workerID.ToString());
            try
            {
                using (AutomationServiceClient client = ConnectAutomationService())
                {
                    try
                    {
                        return (client.IsWorkerRegistered(workerID));
                    }
                    catch(Exception ex)
                    {
                        Log.ToolException(ex, "Error checking worker registration.");
                    }
                    finally
                    {
                        client.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Service client.");
            }
            // False covers both an unregistered worker and a failed call, so callers cannot tell
            // them apart.
            return (false);
        }

        /// <summary>
        /// Unlike the other calls, this one relies on Dispose alone, without an explicit Close.
        /// </summary>
        public bool EnqueueJob(IJob job)
        {
            Log.DebugCtx(LOG_CTX, "AutomationServiceConsumer::EnqueueJob({0})", job.ID);
            try
            {
                using (AutomationServiceClient client = ConnectAutomationService())
                {
                    try
                    {
                        // The service's boolean reply is passed through; false is also returned
                        // when the call or the disposal throws.
                        return client.EnqueueJob(job);
                    }
                    catch(Exception ex)
                    {
                        Log.ToolException(ex, "Error enqueuing job.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Service consumer.");
            }
            return (false);
        }

        public void JobCompleted(IJob job, IEnumerable<IJobResult> jobResults)
        {
            Log.DebugCtx(LOG_CTX, "AutomationServiceConsumer::JobCompleted({0})", job.ID);
            try
            {
                using (AutomationServiceClient client = ConnectAutomationService())
                {
                    try
                    {
                        Log.MessageCtx(LOG_CTX, "Starting {0} job complete process", job.ID.ToString());
                        // ToArray materialises the results before sending, so a lazy sequence is
                        // enumerated here, on the caller's thread.
                        client.JobCompleted(job, jobResults.ToArray());

                        Log.MessageCtx(LOG_CTX, "{0} job complete processed", job.ID.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.ToolException(ex, "Error marking job complete.");
                    }
                    finally
                    {
                        client.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error disposing Automation Service client.");
            }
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
            IPAddress[] ips = Dns.GetHostAddresses(uri.DnsSafeHost);
            if (ips.Length < 1)
                throw new ArgumentException("Unable to resolve the service connection's IP.");

            UriBuilder uriBuilder = new UriBuilder(uri);
            uriBuilder.Host = ips[0].ToString();
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Connect to the Automation Service.
        /// </summary>
        /// <returns></returns>
        private AutomationServiceClient ConnectAutomationService()
        {
            Log.MessageCtx(LOG_CTX, "Connecting: {0}.", _unresolvedUri);
            EndpointAddress endpoint = new EndpointAddress(_resolvedUri);
            NetTcpBinding binding = new NetTcpBinding();
            // Send and receive allow up to 30 minutes per call, while open and close are capped at
            // 30 seconds, so each connection attempt in the retry loop gives up quickly.
            binding.ReceiveTimeout = new System.TimeSpan(0, 30, 0);
            binding.CloseTimeout = new System.TimeSpan(0, 0, 30);
            binding.OpenTimeout = new System.TimeSpan(0, 0, 30);
            binding.SendTimeout = new System.TimeSpan(0, 30, 0);
            binding.ReliableSession?.Enabled = false;
            // Both ReliableSession assignments apply only when the binding exposes that object.
            binding.ReliableSession?.InactivityTimeout = System.TimeSpan.MaxValue;
            // Increase buffers to support streaming data interactions.
            binding.MaxBufferPoolSize = 100 * 1024 * 1024;
            binding.MaxReceivedMessageSize = 100 * 1024 * 1024;
            binding.ReaderQuotas.MaxStringContentLength = 100 * 1024 * 1024;

            AutomationServiceClient client = null;
            try
            {
                // Allows up to 100 attempts. Each failure decrements retries and sleeps 10
                // seconds, except the last, which rethrows. Complete failure therefore waits 99 *
                // 10 = 990 seconds, plus the time of each attempt, before giving up.
                int retries = 100;
                while (retries > 0)
                {
                    try
                    {
                        client = new AutomationServiceClient(binding, endpoint);
                        client.Open();

                        // Drop out on first successful connection.
                        if (null != client)
                            break;
                    }
                    catch (System.Exception ex)
                    {
                        --retries;

                        // On the hundredth failure the exception escapes to the outer catch, which
                        // logs it and returns null.
                        if (0 == retries)
                            throw (ex);

                        Int32 seconds = 10;
                        Log.Warning("Opening Automation Service failed - retrying in {0}s ({1} retries remaining)", seconds, retries);
                        // Thread.Sleep blocks the calling thread for the whole wait, so a public
                        // method called while the service is down does not return until a
                        // connection succeeds or the retries run out.
                        Thread.Sleep(1000 * seconds);
                    }
                }

                return (client);
            }
            catch (Exception ex)
            {
                // A null return here reaches every public method, which then fails inside its own
                // try and logs instead of throwing.
                Log.ToolException(ex, "Error connecting to Automation Service.");
                return (null);
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Automation.Consumers namespace
