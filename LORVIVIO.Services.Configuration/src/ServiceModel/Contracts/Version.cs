using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Configuration.ServiceModel.Contracts
{

    /// <summary>
    /// Version of a service contract assembly, as a client sends it with each request.
    /// </summary>
    [DataContract(Namespace = Version.XmlNamespace)]
    public class Version
    {
        #region Constants
        /// <summary>
        /// XML namespace of the version (and of the message header that carries it).
        /// </summary>
        public const String XmlNamespace = "http://schemas.toolsuite.example/2015/services/Version";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Constructor; from an assembly version.
        /// </summary>
        public Version(System.Version version)
        {
            this.Major = version.Major;
            this.Minor = version.Minor;
            this.Build = version.Build;
            this.Revision = version.Revision;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Major version; a change breaks the contract.
        /// </summary>
        [DataMember]
        public int Major { get; set; }

        /// <summary>
        /// Minor version; a change adds to the contract.
        /// </summary>
        [DataMember]
        public int Minor { get; set; }

        /// <summary>
        /// Build number.
        /// </summary>
        [DataMember]
        public int Build { get; set; }

        /// <summary>
        /// Revision number.
        /// </summary>
        [DataMember]
        public int Revision { get; set; }
        #endregion // Properties

        #region Object Overrides
        /// <summary>
        /// "Major.Minor.Build.Revision".
        /// </summary>
        public override String ToString()
        {
            return String.Format("{0}.{1}.{2}.{3}", this.Major, this.Minor, this.Build, this.Revision);
        }
        #endregion // Object Overrides
    }

} // LORVIVIO.Services.Configuration.ServiceModel.Contracts namespace
