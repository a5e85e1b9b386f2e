using System;

namespace LORVIVIO.Base.Logging.CallbackService
{
    /// <summary>
    /// Hosts an <see cref="ILogCallbackIpcService"/> that writes the messages it receives to a
    /// log target.
    /// </summary>
    public interface ILogCallbackService
    {
        /// <summary>
        /// Opens the service so clients can send messages.
        /// </summary>
        void StartListening();

        /// <summary>
        /// Closes the service, waiting as long as the host allows.
        /// </summary>
        void StopListening();

        /// <summary>
        /// Closes the service within the given time.
        /// </summary>
        void StopListening(TimeSpan timeout);
    } // ILogCallbackService
} // LORVIVIO.Base.Logging.CallbackService namespace
