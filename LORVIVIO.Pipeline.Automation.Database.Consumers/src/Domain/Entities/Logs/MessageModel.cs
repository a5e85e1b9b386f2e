using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs.MappingStrategies;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs
{
    /// <summary>
    /// A log message of a job as the job database stores it.
    /// </summary>
    [DataContract]
    public class MessageModel
    {
        #region Properties
        /// <summary>
        /// Message id.
        /// </summary>
        [DataMember]
        public virtual Guid ID { get; set; }

        /// <summary>
        /// Id of the job that logged the message.
        /// </summary>
        [DataMember]
        public virtual Guid JobId { get; set; }

        /// <summary>
        /// When the message was logged.
        /// </summary>
        [DataMember]
        public virtual DateTime Timestamp { get; set; }

        [DataMember]
        public virtual DatabaseLogLevel Level { get; set; }

        /// <summary>
        /// Log context of the message.
        /// </summary>
        [DataMember]
        public virtual String Context { get; set; }

        [DataMember]
        public virtual String Message { get; set; }
        #endregion // Properties

        #region Constructor(s)
        protected MessageModel()
        {
        }

        /// <summary>
        /// Constructor; for a new message of a job.
        /// </summary>
        public MessageModel(Guid jobId, DateTime timestamp, LogLevel level, String context, String message)
        {
            this.ID = Guid.NewGuid();
            this.JobId = jobId;
            this.Timestamp = timestamp;
            this.Level = DatabaseLogLevelMapping.FromLogLevel(level);
            this.Context = context;
            this.Message = message;
        }
        #endregion // Constructor(s)
    } // MessageModel
} // LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs
