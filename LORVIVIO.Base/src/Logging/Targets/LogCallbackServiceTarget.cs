using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Base.Logging.CallbackService;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// Sends each message to a remote log callback service through a WCF client, one call per
    /// message.
    /// </summary>
    public class LogCallbackServiceTarget : LogTargetBase
    {
        #region Constants

        /// <summary>
        /// The context with log message created from the log callback target.
        /// </summary>
        private const String LogContext = "Log Callback Service Target";
        #endregion // Constants

        #region Member Data

        /// <summary>
        /// The log callback service client.
        /// </summary>
        private readonly LogCallbackServiceClient _logCallbackClient;

        /// <summary>
        /// A locking object to use to store messages.
        /// </summary>
        private readonly Object _messagesLock = new Object();
        #endregion // Member Data

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="LogCallbackServiceTarget"/> class.
        /// </summary>
        public LogCallbackServiceTarget(Int32 pid)
            : base(true, true, true)
        {
            _logCallbackClient = new LogCallbackServiceClient(pid);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LogCallbackServiceTarget"/> class.
        /// </summary>
        /// <param name="remoteHost">The remote host end point address.</param>
        /// <param name="remotePort">The remote port number of the remote host.</param>
        /// <param name="sessionId">
        /// The unique id associated with the current session we're trying to get log information from.
        /// </param>
        /// <param name="uriScheme">The uri scheme that should be used to connect to the remote host.</param>
        public LogCallbackServiceTarget(String remoteHost, UInt16 remotePort, Guid sessionId, String uriScheme)
            : base(true, true, true)
        {
            Binding binding;
            // Only the plain http and net.tcp schemes are accepted; the comparison is ordinal and
            // case-sensitive, so "HTTP" throws.
            if (uriScheme.Equals(Uri.UriSchemeHttp))
            {
                // The http binding sends without security, while net.tcp uses transport security.
                // Both ends must agree on the binding, or the calls fail.
                binding = new WSHttpBinding(SecurityMode.None);
            }
            else if (uriScheme.Equals(Uri.UriSchemeNetTcp))
            {
                binding = new NetTcpBinding(SecurityMode.Transport);
            }
            else
            {
                throw new NotSupportedException(
                    "LogCallbackServiceTarget: Binding for uri scheme '" + uriScheme + "' is not supported.");
            }

            EndpointAddress endpoint = new EndpointAddress(
                String.Format(
                "{0}://{1}:{2}/LogCallback/{3}/LogCallbackService.svc",
                uriScheme,
                remoteHost,
                remotePort,
                sessionId));
            _logCallbackClient = new LogCallbackServiceClient(endpoint, binding);
        }
        #endregion // Constructors

        #region Overridden Methods

        /// <summary>
        /// Process a number of log messages that need to be logged out.
        /// </summary>
        /// <param name="messages">Log messages that need to be processed.</param>
        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            // Serialises callers so that messages from one batch are sent in order and never
            // interleaved with another batch. Any exception from the client escapes and leaves the
            // rest of the batch unsent.
            lock (_messagesLock)
            {
                foreach (LogMessage message in messages)
                {
                    _logCallbackClient.WriteLogMessage(message);
                }
            }
        }
        #endregion // Overridden Methods
    } // LogCallbackServiceTarget
}
