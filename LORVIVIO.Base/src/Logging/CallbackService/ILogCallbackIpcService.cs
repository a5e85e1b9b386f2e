using System;
using System.ServiceModel;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.CallbackService
{
    /// <summary>
    /// Contract of the service a child process sends its log messages to.
    /// </summary>
    [ServiceContract(Namespace = LogCallbackServiceNamespace.Namespace)]
    [ServiceKnownType("GetLogCallbackServiceKnownTypes", typeof(LogCallbackIpcServiceKnownTypeHelper))]
    public interface ILogCallbackIpcService
    {
        /// <summary>
        /// Address the service listens on.
        /// </summary>
        Uri ServiceUri { get; }

        /// <summary>
        /// Hands one log message to the service's log target.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void WriteLogMessage(LogMessage logMessage);
    } // ILogCallbackIpcService
} // LORVIVIO.Base.Logging.CallbackService namespace
