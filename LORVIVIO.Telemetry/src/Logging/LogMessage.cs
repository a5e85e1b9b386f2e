using System;

namespace LORVIVIO.Telemetry.Logging
{
    /// <summary>
    /// Provides a class which holds a log message produced by the Telemetry system.
    /// </summary>
    public sealed class LogMessage
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="LogMessage"/> object.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="message">The message text.</param>
        /// <exception cref="ArgumentNullException">The supplied message value is null or empty.</exception>
        internal LogMessage(MessageSeverity severity, ushort messageId, string message)
        {
            // An empty string is rejected as well as null, both reported as ArgumentNullException.
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            Message = message;
            MessageId = messageId;
            Severity = severity;
        }

        /// <summary>
        /// Gets the text of the log message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the message Id.
        /// </summary>
        public ushort MessageId { get; }

        /// <summary>
        /// Gets the message severity.
        /// </summary>
        public MessageSeverity Severity { get; }
    }
}
