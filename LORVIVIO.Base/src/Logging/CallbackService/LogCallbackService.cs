/*
 * Hosts a WCF endpoint so that log messages sent by another process or machine reach a local log
 * target. One constructor listens on a named pipe keyed by this process id; the other listens on a
 * per-session network address over net.tcp with transport security or over http. Both constructors
 * register the ILogCallbackIpcService contract and install
 * LogCallbackIpcServiceDataContractResolver on every operation. Callers construct the service,
 * call StartListening to open the host and StopListening to close it. A WCF ServiceHost cannot be
 * reopened after closing, so a stopped instance cannot listen again.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.CallbackService
{
    /// <summary>
    /// This class encapsulates the code to listen for log messages across an interprocess
    /// communications gateway.
    /// </summary>
    public class LogCallbackService : ILogCallbackService
    {
        #region Public Properties

        /// <summary>
        /// Applied to every binding as the receive timeout, so a connection that stays idle for
        /// more than an hour is dropped by WCF.
        /// </summary>
        public static readonly TimeSpan ReceiveTimeout = TimeSpan.FromHours(1);
        #endregion

        #region Private Fields

        private readonly ILogCallbackIpcService _ipcService;

        private readonly ServiceHost _serviceHost;

        #endregion

        #region Constructor(s)

        public LogCallbackService(ILogTarget logTarget)
        {
            if (logTarget == null)
            {
                throw new ArgumentNullException("logTarget");
            }

            _ipcService = new LogCallbackIpcService(logTarget);
            // Hosting an existing object requires InstanceContextMode.Single, which both service
            // classes declare.
            _serviceHost = new ServiceHost(_ipcService);

            ServiceHost host = _serviceHost;
            Type contract = typeof(ILogCallbackIpcService);
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
            {
                ReceiveTimeout = ReceiveTimeout
            };
            // The endpoint address is the pipe URI built by the service, and the returned
            // endpoint's contract gives the operations to configure.
            IEnumerable<OperationDescription> serviceOps = host.AddServiceEndpoint(contract, binding, _ipcService.ServiceUri).Contract.Operations;
            foreach (OperationDescription operationDescription in serviceOps)
            {
                // Find returns null when the behavior is absent; the next line relies on the
                // default data contract serializer behavior being attached to each operation.
                DataContractSerializerOperationBehavior dcsob =
                    operationDescription.Behaviors.Find<DataContractSerializerOperationBehavior>();
                dcsob.DataContractResolver = new LogCallbackIpcServiceDataContractResolver();
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LogCallbackService"/> class to be used
        /// for Remote Log Messages.
        /// </summary>
        public LogCallbackService(ILogTarget logTarget, UInt16 port, Guid sessionId, bool http=false)
        {
            if (logTarget == null)
            {
                throw new ArgumentNullException("logTarget");
            }

            // The remote service builds its address from the host name, port and session id, which
            // the endpoint below uses.
            _ipcService = new LogCallbackIpcRemoteService(logTarget, port, sessionId, http);
            _serviceHost = new ServiceHost(_ipcService);

            ServiceEndpoint endpoint;
            if (http)
            {
                // With http set, the endpoint uses WSHttpBinding with SecurityMode.None; otherwise
                // it uses NetTcpBinding with transport security. Both use the same contract,
                // timeout and address.
                endpoint = _serviceHost.AddServiceEndpoint(
                    typeof(ILogCallbackIpcService),
                    new WSHttpBinding(SecurityMode.None)
                    {
                        ReceiveTimeout = ReceiveTimeout
                    },
                    _ipcService.ServiceUri);
            }
            else
            {
                endpoint = _serviceHost.AddServiceEndpoint(
                    typeof(ILogCallbackIpcService),
                    new NetTcpBinding(SecurityMode.Transport)
                    {
                        ReceiveTimeout = ReceiveTimeout
                    },
                    _ipcService.ServiceUri);
            }

            // Same resolver setup as the named-pipe constructor, so both transports serialize
            // message codes the same way.
            IEnumerable<OperationDescription> serviceOps = endpoint.Contract.Operations;
            foreach (OperationDescription operationDescription in serviceOps)
            {
                DataContractSerializerOperationBehavior dcsob =
                    operationDescription.Behaviors.Find<DataContractSerializerOperationBehavior>();
                dcsob.DataContractResolver = new LogCallbackIpcServiceDataContractResolver();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Open throws if the host has already been opened, closed or aborted.
        /// </summary>
        public void StartListening()
        {
            if (_serviceHost == null)
            {
                throw new Exception("Internal ServiceHost not initialised.");
            }

            _serviceHost.Open();
        }

        public void StopListening()
        {
            // A negative tick count tells the overload below to use the host's default close
            // timeout.
            StopListening(TimeSpan.FromTicks(-1));
        }

        public void StopListening(TimeSpan timeout)
        {
            if (_serviceHost == null)
            {
                throw new Exception("Internal ServiceHost not initialised.");
            }

            // Stays false unless a graceful close completes, so the finally block aborts the host
            // in every other case.
            bool succeeded = false;
            try
            {
                // A faulted host cannot be closed gracefully, so it falls straight through to
                // Abort.
                if (_serviceHost.State != CommunicationState.Faulted)
                {
                    if (timeout.Ticks < 0)
                    {
                        _serviceHost.Close();
                    }
                    else
                    {
                        _serviceHost.Close(timeout);
                    }
                    succeeded = true;
                }
            }
            catch (CommunicationException)
            {}
            catch (TimeoutException)
            {}
            catch
            {
                // Any other exception still propagates, but the finally block aborts the host
                // first.
                throw;
            }
            finally
            {
                if (!succeeded)
                {
                    // Abort tears the host down at once without waiting for in-flight calls, so
                    // StopListening always leaves the host no longer listening.
                    _serviceHost.Abort();
                }
            }
        }

        #endregion
    }
}
