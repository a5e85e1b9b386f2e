using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults
{
    /// <summary>
    /// The result of a job as the job database stores it (one a job).
    /// </summary>
    [DataContract]
    public class JobResultModel
    {
        #region Properties
        /// <summary>
        /// Id of the job.
        /// </summary>
        [DataMember]
        public virtual Guid JobId { get; set; }

        /// <summary>
        /// Whether the job succeeded.
        /// </summary>
        [DataMember]
        public virtual bool Succeeded { get; set; }

        /// <summary>
        /// Changes found in the result since it was first stored.
        /// </summary>
        [DataMember]
        public virtual IList<Change> Changes { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public JobResultModel()
        {
            this.Changes = new List<Change>();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// The changes from this result to a newer form of it, one for each property that differs.
        /// </summary>
        public virtual List<Change> DetailedCompare(JobResultModel newer)
        {
            return Change.Compare<JobResultModel>(this, newer);
        }
        #endregion // Methods
    } // JobResultModel
} // LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults
