using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs
{
    /// <summary>
    /// A job as the job database stores it: the automation server that took it, the host that
    /// processed it, its state and the history of its changes.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AssetBuilderJobModel))]
    public class JobModel
    {
        #region Properties
        /// <summary>
        /// Job id.
        /// </summary>
        [DataMember]
        public virtual Guid ID { get; set; }

        /// <summary>
        /// When the job was created (UTC).
        /// </summary>
        [DataMember]
        public virtual DateTime CreatedAt { get; set; }

        /// <summary>
        /// Automation server host that holds the job.
        /// </summary>
        [DataMember]
        public virtual String Server { get; set; }

        /// <summary>
        /// Worker host that processed the job (null until one has).
        /// </summary>
        [DataMember]
        public virtual String ProcessingHost { get; set; }

        /// <summary>
        /// Job state name.
        /// </summary>
        [DataMember]
        public virtual String State { get; set; }

        /// <summary>
        /// Changes found in the job since it was first stored, newest first.
        /// </summary>
        [DataMember]
        public virtual IList<Change> Changes { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public JobModel()
        {
            this.Changes = new List<Change>();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// The changes from this job to a newer form of it, one for each property that differs.
        /// </summary>
        public virtual List<Change> DetailedCompare(JobModel newer)
        {
            return Change.Compare<JobModel>(this, newer);
        }
        #endregion // Methods
    } // JobModel
} // LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs
