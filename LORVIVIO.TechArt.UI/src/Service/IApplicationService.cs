using System;
using System.ServiceModel;
using LORVIVIO.TechArt.Data;

namespace LORVIVIO.TechArt.UI.Service
{
    /// <summary>
    /// The contract an application hosts on its named pipe, through which other applications send
    /// it data messages.
    /// </summary>
    [ServiceContract]
    public interface IApplicationService
    {
        /// <summary>
        /// Hands the message, tagged with an action name, to the receiving application.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReceiveMessage(String action, IData message);
    }
}
