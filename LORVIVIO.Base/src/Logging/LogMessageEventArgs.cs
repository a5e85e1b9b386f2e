using System;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Arguments of a single log message, as raised by a <see cref="Log"/> and handed to its
    /// targets.
    /// </summary>
    public class LogMessageEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Level of the message.
        /// </summary>
        public LogLevel Level { get; private set; }

        /// <summary>
        /// Message context; null when the message was logged without one.
        /// </summary>
        public String Context { get; private set; }

        /// <summary>
        /// Message text, with any format arguments already applied.
        /// </summary>
        public String Message { get; private set; }

        /// <summary>
        /// Local time the message was created.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Text as it is written out by file targets; the message text unless set otherwise.
        /// </summary>
        public String PreformattedMessage
        {
            get { return (m_preformattedMessage ?? this.Message); }
            internal set { m_preformattedMessage = value; }
        }

        /// <summary>
        /// Message code the message was logged with, if any.
        /// </summary>
        public MessageCode MessageCode { get; internal set; }

        /// <summary>
        /// Profile id of a Profile Begin End message, if any.
        /// </summary>
        public Guid? ProfileId { get; internal set; }
        #endregion // Properties

        #region Member Data
        private String m_preformattedMessage;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Info message without a context.
        /// </summary>
        public LogMessageEventArgs(String msg)
            : this(LogLevel.Info, null, msg)
        {
        }

        /// <summary>
        /// Info message with a context.
        /// </summary>
        public LogMessageEventArgs(String ctx, String msg)
            : this(LogLevel.Info, ctx, msg)
        {
        }

        /// <summary>
        /// Message of the given level without a context.
        /// </summary>
        public LogMessageEventArgs(LogLevel level, String msg)
            : this(level, null, msg)
        {
        }

        /// <summary>
        /// Message of the given level with a context.
        /// </summary>
        public LogMessageEventArgs(LogLevel level, String ctx, String msg)
            : this(level, ctx, msg, DateTime.Now)
        {
        }

        /// <summary>
        /// Message of the given level with a context and creation time.
        /// </summary>
        internal LogMessageEventArgs(LogLevel level, String ctx, String msg, DateTime timestamp)
        {
            this.Level = level;
            this.Context = ctx;
            this.Message = msg;
            this.Timestamp = timestamp;
        }

        /// <summary>
        /// Arguments carrying a stored log message.
        /// </summary>
        internal LogMessageEventArgs(LogMessage message)
            : this(message.Level, message.Context, message.Message, message.Timestamp)
        {
            this.MessageCode = message.MessageCode;
            this.ProfileId = message.ProfileId;
        }
        #endregion // Constructor(s)
    } // LogMessageEventArgs
} // LORVIVIO.Base.Logging namespace
