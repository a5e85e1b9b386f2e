using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

namespace LORVIVIO.Base.Logging.Model
{
    /// <summary>
    /// A single stored log message, as held by log files and sent to the log callback service.
    /// </summary>
    [DataContract(Namespace = CallbackService.LogCallbackServiceNamespace.Namespace)]
    public sealed class LogMessage
    {
        #region Properties
        /// <summary>
        /// Level of the message.
        /// </summary>
        [DataMember]
        public LogLevel Level { get; private set; }

        /// <summary>
        /// Message context; null when logged without one.
        /// </summary>
        [DataMember]
        public String Context { get; private set; }

        /// <summary>
        /// Message text.
        /// </summary>
        [DataMember]
        public String Message { get; private set; }

        /// <summary>
        /// Message code, if any.
        /// </summary>
        [DataMember]
        public MessageCode MessageCode { get; private set; }

        /// <summary>
        /// Time the message was logged.
        /// </summary>
        [DataMember]
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// System context (the log file's context group); null for the default one.
        /// </summary>
        [DataMember]
        public String SystemContext { get; private set; }

        /// <summary>
        /// Name or id of the thread the message was logged on.
        /// </summary>
        [DataMember]
        public String Thread { get; private set; }

        /// <summary>
        /// Id of the task the message was logged in, if any.
        /// </summary>
        [DataMember]
        public Int32? TaskId { get; private set; }

        /// <summary>
        /// Profile id of a Profile Begin End message, if any.
        /// </summary>
        [DataMember]
        public Guid? ProfileId { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Creates a message from all of its parts.
        /// </summary>
        public LogMessage(LogLevel level, String context, String message, MessageCode messageCode, DateTime timestamp,
            String systemContext, String thread, Int32? taskId, Guid? profileId)
        {
            this.Level = level;
            this.Context = context;
            this.Message = message;
            this.MessageCode = messageCode;
            this.Timestamp = timestamp;
            this.SystemContext = systemContext;
            this.Thread = thread;
            this.TaskId = taskId;
            this.ProfileId = profileId;
        }

        /// <summary>
        /// Creates a message from log event arguments, stamped with the current thread and task.
        /// </summary>
        public LogMessage(LogMessageEventArgs e, String systemContext)
            : this(e.Level, e.Context, e.PreformattedMessage, e.MessageCode, e.Timestamp, systemContext,
                  System.Threading.Thread.CurrentThread.Name ?? System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture),
                  System.Threading.Tasks.Task.CurrentId, e.ProfileId)
        {
        }

        /// <summary>
        /// Reads a message from the element the reader is on (named after its level) and moves
        /// past it.
        /// </summary>
        internal LogMessage(XmlReader reader, String systemContext)
        {
            this.Level = LogLevelUtils.GetLogLevelFromXmlElementName(reader.Name);
            this.SystemContext = systemContext;
            this.Context = reader.GetAttribute("context");
            this.Thread = reader.GetAttribute("thread");
            Int32 task;
            if (Int32.TryParse(reader.GetAttribute("task"), out task))
                this.TaskId = task;
            Guid profileId;
            if (Guid.TryParse(reader.GetAttribute("profileId"), out profileId))
                this.ProfileId = profileId;
            MessageCode code;
            if (MessageCode.TryParse(reader.GetAttribute("code"), out code))
                this.MessageCode = code;
            Int64 ticks;
            if (Int64.TryParse(reader.GetAttribute("timestamp_ticks"), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
                this.Timestamp = new DateTime(ticks);
            if (reader.IsEmptyElement)
                reader.Skip();
            else
                this.Message = reader.ReadElementContentAsString();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Writes the message's attributes and text into the element the writer has open.
        /// </summary>
        internal void Serialise(XmlWriter writer, IFormatProvider formatProvider)
        {
            writer.WriteAttributeString("timestamp_ticks", this.Timestamp.Ticks.ToString(formatProvider));
            if (this.Context != null)
                writer.WriteAttributeString("context", this.Context);
            if (this.MessageCode != null)
                writer.WriteAttributeString("code", this.MessageCode.ToString());
            if (this.ProfileId.HasValue)
                writer.WriteAttributeString("profileId", this.ProfileId.Value.ToString());
            if (this.TaskId.HasValue)
                writer.WriteAttributeString("task", this.TaskId.Value.ToString(formatProvider));
            if (this.Thread != null)
                writer.WriteAttributeString("thread", this.Thread);
            if (this.Message != null)
                writer.WriteString(this.Message);
        }
        #endregion // Methods
    } // LogMessage
} // LORVIVIO.Base.Logging.Model namespace
