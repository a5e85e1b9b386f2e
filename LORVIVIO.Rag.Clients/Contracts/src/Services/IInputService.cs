using System.ServiceModel;
using System.Windows.Input;
using LORVIVIO.Rag.Contracts.Data;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// Keyboard and mouse input queued to a game.
    /// </summary>
    [ServiceContract]
    public interface IInputService
    {
        /// <summary>
        /// Queues a keyboard event to be processed.
        /// </summary>
        [OperationContract]
        void QueueKeyboardEvent(KeyboardEvent evt, Key key);

        /// <summary>
        /// Queues a mouse event to be processed; the position is given with the size of the
        /// monitor it is on.
        /// </summary>
        [OperationContract]
        void QueueMouseEvent(MouseEvent evt, double x, double y, int wheelDelta, double width, double height);
    } // IInputService

} // LORVIVIO.Rag.Contracts.Services namespace
