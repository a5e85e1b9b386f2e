using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking
{

    /// <summary>
    /// The tools version a machine has synced for a tools branch.
    /// </summary>
    [DataContract]
    public class SyncEntry
    {
        /// <summary>
        /// Tools branch name.
        /// </summary>
        [DataMember]
        public String Branch { get; set; }

        /// <summary>
        /// Major version.
        /// </summary>
        [DataMember]
        public Int32 MajorVersion { get; set; }

        /// <summary>
        /// Minor version.
        /// </summary>
        [DataMember]
        public Int32 MinorVersion { get; set; }
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking namespace
