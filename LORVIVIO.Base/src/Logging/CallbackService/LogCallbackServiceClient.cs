/*
 * WCF client proxy for the log callback contract. Given a pid, it targets that process's
 * named-pipe service with the same template and transport security; otherwise it uses an explicit
 * address and binding. WriteLogMessage forwards each message through the channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.CallbackService
{
    /// <summary>
    /// Client side of a <see cref="LogCallbackService"/>.
    /// </summary>
    internal class LogCallbackServiceClient :
        ClientBase<ILogCallbackIpcService>, ILogCallbackIpcService
    {
        /// <summary>
        /// The pid must be that of the process hosting LogCallbackIpcService, otherwise the pipe
        /// address matches nothing.
        /// </summary>
        public LogCallbackServiceClient(int pid)
            : base(new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport),
                new EndpointAddress(String.Format(LogCallbackIpcService.ServiceUriTemplate, pid)))
        {
        }

        public LogCallbackServiceClient(EndpointAddress endPointAddress, Binding binding)
            : base(binding, endPointAddress)
        {
        }

        public Uri ServiceUri
        {
            // The client has no listening address of its own.
            get { throw new NotSupportedException("Not supported from client."); }
        }

        public void WriteLogMessage(LogMessage logMessage)
        {
            Channel.WriteLogMessage(logMessage);
        }
    }
}
