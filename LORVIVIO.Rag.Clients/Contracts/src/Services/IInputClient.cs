using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LORVIVIO.Rag.Contracts.Data;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// The caller's side of IInputService: the same operations, also as tasks. The task forms
    /// carry the actions of the IInputService operations, so they are answered by any
    /// IInputService.
    /// </summary>
    [ServiceContract(Name = "IInputService")]
    public interface IInputClient : IInputService
    {
        /// <summary>
        /// Queues a keyboard event asynchronously to be processed.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IInputService/QueueKeyboardEvent",
            ReplyAction = "http://tempuri.org/IInputService/QueueKeyboardEventResponse")]
        Task QueueKeyboardEventAsync(KeyboardEvent evt, Key key);

        /// <summary>
        /// Queues a mouse event asynchronously to be processed.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IInputService/QueueMouseEvent",
            ReplyAction = "http://tempuri.org/IInputService/QueueMouseEventResponse")]
        Task QueueMouseEventAsync(MouseEvent evt, double x, double y, int wheelDelta, double width, double height);
    } // IInputClient

} // LORVIVIO.Rag.Contracts.Services namespace
