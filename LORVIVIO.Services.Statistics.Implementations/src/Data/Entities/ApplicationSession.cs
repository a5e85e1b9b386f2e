using System;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Statistics.Data.Entities
{
    /// <summary>
    /// One run of an application: when it opened (and closed, with its exit code), by whom, on
    /// which machine, and the session that started it.
    /// </summary>
    public class ApplicationSession : DomainEntityBase
    {
        #region Properties
        public virtual Guid SessionGuid { get; set; }

        public virtual DateTime OpenTimestamp { get; set; }

        /// <summary>
        /// Null until the session's exit info arrives.
        /// </summary>
        public virtual DateTime? CloseTimestamp { get; set; }

        /// <summary>
        /// Null until the session's exit info arrives.
        /// </summary>
        public virtual Int32? ExitCode { get; set; }

        public virtual ApplicationSession ParentSession { get; set; }

        public virtual Application Application { get; set; }

        public virtual User User { get; set; }

        public virtual Machine Machine { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Services.Statistics.Data.Entities namespace
