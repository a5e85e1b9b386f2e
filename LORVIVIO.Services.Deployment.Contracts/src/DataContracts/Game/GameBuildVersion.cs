using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Deployment.Contracts.DataContracts.Game
{

    /// <summary>
    /// A game build version of a game branch.
    /// </summary>
    [DataContract]
    public class GameBuildVersion
    {
        /// <summary>
        /// Game branch name.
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

} // LORVIVIO.Services.Deployment.Contracts.DataContracts.Game namespace
