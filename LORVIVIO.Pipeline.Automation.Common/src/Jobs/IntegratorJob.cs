using System;
using System.Runtime.Serialization;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Job that runs a Perforce integration through a branch spec.
    /// </summary>
    [DataContract]
    public class IntegratorJob : Job, IJob
    {
        #region Member Data
        /// <summary>
        /// The integration to run (branch spec and resolve options).
        /// </summary>
        [DataMember]
        public Integration Integration { get; set; }
        #endregion // Member Data

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public IntegratorJob()
            : base()
        {
            this.Role = CapabilityType.Integrator;
        }
        #endregion // Constructor
    }
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
