using System;

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// A message a universal log file holds until it is written, or has read back from a file.
    /// </summary>
    public class UniversalLogFileBufferedMessage
    {
        #region Properties
        /// <summary>
        /// Level of the message.
        /// </summary>
        public LogLevel Level { get; private set; }

        /// <summary>
        /// Context the message is grouped under in the file; null for the default one.
        /// </summary>
        public String Context { get; private set; }

        /// <summary>
        /// Message text.
        /// </summary>
        public String Message { get; private set; }

        /// <summary>
        /// Text written after the message when it differs from it (e.g. exception details).
        /// </summary>
        public String FormattedMessage { get; private set; }

        /// <summary>
        /// Time the message was logged.
        /// </summary>
        public DateTime Timestamp { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Creates a buffered message.
        /// </summary>
        public UniversalLogFileBufferedMessage(LogLevel level, String context, String message, String formattedMessage, DateTime timestamp)
        {
            this.Level = level;
            this.Context = context;
            this.Message = message;
            this.FormattedMessage = formattedMessage;
            this.Timestamp = timestamp;
        }
        #endregion // Constructor(s)
    } // UniversalLogFileBufferedMessage
} // LORVIVIO.Base.Logging.Universal namespace
