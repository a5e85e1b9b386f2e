/*
 * Network-facing callback endpoint that builds a per-session address over either net.tcp or http
 * from the local host name, a port and a session Guid. Each message it receives is handed to the
 * log target as a one-element batch. WCF hosts it as a single instance with single-threaded
 * dispatch, so calls reach the target one at a time.
 */
using System;
using System.Net;
using System.ServiceModel;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.CallbackService
{
    /// <summary>
    /// Service that receives new log messages over the network.
    /// </summary>
#pragma warning disable 1591
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Single,
        Namespace = LogCallbackServiceNamespace.Namespace)]
#pragma warning restore 1591
    internal class LogCallbackIpcRemoteService : ILogCallbackIpcService
    {
        internal const string ServiceUriTemplate = "{0}://{1}:{2}/LogCallback/{3}/LogCallbackService.svc";

        private readonly ILogTarget _logTarget;
        private readonly Uri _serviceUri;

        public LogCallbackIpcRemoteService(ILogTarget logTarget, UInt16 port, Guid sessionId, bool http = false)
        {
            if (logTarget == null)
            {
                throw new ArgumentNullException("logTarget");
            }

            LogFactory.ApplicationLog.Message(String.Format("LogCallbackIpcRemoteService http={0}", http));

            _logTarget = logTarget;
            // Dns.GetHostName puts this machine's name in the address, and the Guid is formatted
            // with its default hyphenated form.
            _serviceUri = new Uri(String.Format(LogCallbackIpcRemoteService.ServiceUriTemplate,
                http ? "http" : "net.tcp",
                Dns.GetHostName(), port, sessionId));
        }

        public Uri ServiceUri
        {
            get { return _serviceUri; }
        }

        public void WriteLogMessage(LogMessage logMessage)
        {
            // Wraps the single message in an array because the target only accepts batches.
            _logTarget.ProcessMessages(new LogMessage[] { logMessage });
        }
    }
}
