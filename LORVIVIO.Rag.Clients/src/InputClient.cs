using System.ServiceModel;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LORVIVIO.Rag.Clients
{
    /// <summary>
    /// A client which allows sending input to the specified connection.
    /// </summary>
    public class InputClient : ClientBase<IInputClient>, IInputClient, IInputService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="InputClient"/> class.
        /// </summary>
        /// <param name="binding"></param>
        /// <param name="remoteAddress"></param>
        public InputClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        #endregion // Constructor(s)

        #region IInputService Methods

        /// <summary>
        /// Queues a keyboard event to be processed.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="key"></param>
        public void QueueKeyboardEvent(KeyboardEvent evt, Key key)
        {
            Channel.QueueKeyboardEvent(evt, key);
        }

        /// <summary>
        /// Queues a mouse event to be processed.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="x">X position of the mouse.</param>
        /// <param name="y">Y position of the mouse.</param>
        /// <param name="wheelDelta">The delta of the mouse wheel.</param>
        /// <param name="width">The monitors width.</param>
        /// <param name="height">The monitors height.</param>
        public void QueueMouseEvent(MouseEvent evt, double x, double y, int wheelDelta, double width, double height)
        {
            Channel.QueueMouseEvent(evt, x, y, wheelDelta, width, height);
        }

        /// <summary>
        /// Queues a keyboard event asynchronously to be processed.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public Task QueueKeyboardEventAsync(KeyboardEvent evt, Key key)
        {
            // Channel is typed as IInputClient, which carries these Task-returning calls. The
            // synchronous methods above call the IInputService members it inherits on the same
            // channel, so the channel has to implement both contracts.
            return (Channel.QueueKeyboardEventAsync(evt, key));
        }

        /// <summary>
        /// Queues a mouse event asynchronously to be processed.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="x">X position of the mouse.</param>
        /// <param name="y">Y position of the mouse.</param>
        /// <param name="wheelDelta">The delta of the mouse wheel.</param>
        /// <param name="width">The monitors width.</param>
        /// <param name="height">The monitors height.</param>
        /// <returns></returns>
        public Task QueueMouseEventAsync(MouseEvent evt, double x, double y, int wheelDelta, double width, double height)
        {
            // x and y always travel with the monitor width and height rather than on their own, so
            // keep all four in the same units. wheelDelta is passed through unchanged.
            return (Channel.QueueMouseEventAsync(evt, x, y, wheelDelta, width, height));
        }
        #endregion // IInputService Methods
    }
}
