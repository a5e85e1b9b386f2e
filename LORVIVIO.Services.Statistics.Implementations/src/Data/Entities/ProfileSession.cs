using System;
using System.Collections.Generic;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Statistics.Data.Entities
{
    /// <summary>
    /// A timed profile of work done inside an application session, with its tree of samples.
    /// </summary>
    public class ProfileSession : DomainEntityBase
    {
        #region Properties
        public virtual ApplicationSession ApplicationSession { get; set; }

        public virtual Guid SessionGuid { get; set; }

        public virtual Guid? ParentSessionGuid { get; set; }

        public virtual String Name { get; set; }

        public virtual DateTime StartTime { get; set; }

        public virtual DateTime EndTime { get; set; }

        /// <summary>
        /// The samples that have no parent sample; saving the session saves them and their
        /// children.
        /// </summary>
        public virtual IList<ProfileSample> TopLevelSamples { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Services.Statistics.Data.Entities namespace
