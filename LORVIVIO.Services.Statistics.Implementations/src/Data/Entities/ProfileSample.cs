using System;
using System.Collections.Generic;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Statistics.Data.Entities
{
    /// <summary>
    /// One timed metric of a profile session; samples nest.
    /// </summary>
    public class ProfileSample : DomainEntityBase
    {
        #region Properties
        public virtual ProfileSession ProfileSession { get; set; }

        /// <summary>
        /// Null for a top-level sample.
        /// </summary>
        public virtual ProfileSample ParentSample { get; set; }

        public virtual String Metric { get; set; }

        public virtual DateTime StartTime { get; set; }

        public virtual DateTime EndTime { get; set; }

        public virtual IList<ProfileSample> ChildSamples { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Services.Statistics.Data.Entities namespace
