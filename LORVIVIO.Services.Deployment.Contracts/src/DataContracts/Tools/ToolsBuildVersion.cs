using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools
{

    /// <summary>
    /// A tools build version of a tools branch.
    /// </summary>
    [DataContract]
    public class ToolsBuildVersion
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

        /// <summary>
        /// Whether this version has been deployed.
        /// </summary>
        [DataMember]
        public Boolean Deployed { get; set; }
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools namespace
