/*
 * Local callback endpoint whose named-pipe address is keyed by the current process id, so another
 * process on the same machine can reach it knowing only that id. Each received message is passed
 * to the log target as a one-element batch. WCF dispatches calls to this single instance one at a
 * time.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.CallbackService
{
    /// <summary>
    /// Service that receives new log messages.
    /// </summary>
#pragma warning disable 1591
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Single,
        Namespace = LogCallbackServiceNamespace.Namespace)]
#pragma warning restore 1591
    internal class LogCallbackIpcService : ILogCallbackIpcService
    {
        internal const string ServiceUriTemplate = "net.pipe://localhost/LogCallback/{0}/LogCallbackService.svc";

        private readonly ILogTarget _logTarget;
        private readonly Uri _serviceUri;

        public LogCallbackIpcService(ILogTarget logTarget)
        {
            if (logTarget == null)
            {
                throw new ArgumentNullException("logTarget");
            }

            _logTarget = logTarget;
            // The address uses the id of the hosting process, so only one such service can listen
            // per process.
            Process currentProcess = Process.GetCurrentProcess();
            _serviceUri = new Uri(String.Format(LogCallbackIpcService.ServiceUriTemplate, currentProcess.Id));
        }

        public Uri ServiceUri
        {
            get { return _serviceUri; }
        }

        public void WriteLogMessage(LogMessage logMessage)
        {
            _logTarget.ProcessMessages(new LogMessage[] { logMessage });
        }
    }
}
