using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Game
{

    /// <summary>
    /// A game build version as synced on a machine for a platform.
    /// </summary>
    [DataContract]
    public class GameBuildTracking
    {
        /// <summary>
        /// Game branch name.
        /// </summary>
        [DataMember]
        public String Branch { get; set; }

        /// <summary>
        /// Machine the build is on.
        /// </summary>
        [DataMember]
        public String MachineName { get; set; }

        /// <summary>
        /// Platform of the build.
        /// </summary>
        [DataMember]
        public String Platform { get; set; }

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
        /// When the build was recorded.
        /// </summary>
        [DataMember]
        public DateTime Timestamp { get; set; }
    }

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Game namespace
